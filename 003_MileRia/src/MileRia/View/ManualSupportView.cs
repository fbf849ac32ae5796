/*
 * Shows three setting rows for size X, size Y and angle, stacked vertically. The rows come from a
 * fresh ManualSupportSettings, which the MSSettings property exposes to callers. Each row writes
 * its value through that object's SetValueAction and follows language changes until it closes.
 */
using ZenbeLio.Agg.UI;
using ZenbeLio.MatterControl;
using MileRia.Setting;

namespace MileRia.View
{
    public class ManualSupportView : FlowLayoutWidget
    {
        /// <summary>
        /// Created in the constructor and never replaced afterwards, so callers always read the
        /// same instance that the rows write to.
        /// </summary>
        public ManualSupportSettings MSSettings { get; private set; }
        public ManualSupportView(ThemeConfig theme, PrinterConfig printer) : base(FlowDirection.TopToBottom)
        {
            AnchorAll();
            MSSettings = new ManualSupportSettings();
            // Passed by ref to all three CreateItemRow calls, so they share one counter in the
            // order X, Y, angle.
            int rowIndex = 0;
            var sizeXRow = SettingsRowW.CreateItemRow(MSSettings.SizeXSeting, printer, theme, ref rowIndex, valueFirst: false, ValueAction: MSSettings.SetValueAction);
            var sizeYRow = SettingsRowW.CreateItemRow(MSSettings.SizeYSeting, printer, theme, ref rowIndex, valueFirst: false, ValueAction: MSSettings.SetValueAction);
            var angleRow = SettingsRowW.CreateItemRow(MSSettings.AngleSeting, printer, theme, ref rowIndex, valueFirst: false, ValueAction: MSSettings.SetValueAction);

            AddChild(sizeXRow);
            AddChild(sizeYRow);
            AddChild(angleRow);

            // These casts throw if CreateItemRow returns anything other than a SettingsRowW; each
            // subscription is removed when its row closes.
            Setting.LanguageWSelector.Instance.LanguageChanged += ((SettingsRowW)sizeXRow).ChangeLanguage;
            Setting.LanguageWSelector.Instance.LanguageChanged += ((SettingsRowW)sizeYRow).ChangeLanguage;
            Setting.LanguageWSelector.Instance.LanguageChanged += ((SettingsRowW)angleRow).ChangeLanguage;
            sizeXRow.Closed += (s, e) => Setting.LanguageWSelector.Instance.LanguageChanged -= ((SettingsRowW)sizeXRow).ChangeLanguage;
            sizeYRow.Closed += (s, e) => Setting.LanguageWSelector.Instance.LanguageChanged -= ((SettingsRowW)sizeYRow).ChangeLanguage;
            angleRow.Closed += (s, e) => Setting.LanguageWSelector.Instance.LanguageChanged -= ((SettingsRowW)angleRow).ChangeLanguage;
        }
    }
}
