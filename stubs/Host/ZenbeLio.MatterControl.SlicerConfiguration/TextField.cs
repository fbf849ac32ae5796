// Plain stand-in for the host application's TextField: a text edit; what the user types becomes the value.
namespace ZenbeLio.MatterControl.SlicerConfiguration
{
	public class TextField : UIField
	{
		private readonly TextEditWidget textEdit = new TextEditWidget("");

		public TextField(ThemeConfig theme)
		{
			Content = textEdit;
			textEdit.EditComplete += (s, e) => SetValue(textEdit.Text, userInitiated: true);
		}

		protected override void OnValueChanged(FieldChangedEventArgs fieldChangedEventArgs)
		{
			textEdit.Text = Value;
			base.OnValueChanged(fieldChangedEventArgs);
		}
	}
}
