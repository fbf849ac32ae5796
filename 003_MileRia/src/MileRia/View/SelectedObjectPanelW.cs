/*
 * Shows a collapsible properties panel for the scene's selected object. It has translation, scale
 * and rotation vector columns, a percent toggle and proportion lock for scale, an OK button, and a
 * material dropdown with a colour swatch. Editing a field only updates transV, scaleV or rotateV;
 * the object changes only when OK passes UpdateObjectMatrix to the scene's undo-buffer helper,
 * after which the fields are reset. Selection changes show or hide the panel, refresh the
 * displayed size and sync the dropdown, and undo-buffer changes re-read the size. Dropdown
 * positions map to the RightExtruder and LeftExtruder numbers set by OnExtruderTrainsChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ZenbeLio.DataConverters3D;
using ZenbeLio.Agg.Image;
using ZenbeLio.Agg.UI;
using ZenbeLio.MatterControl.CustomWidgets;

using ZenbeLio.VectorMath;

using ZenbeLio.MatterControl;
using ZenbeLio.MatterControl.DesignTools.Operations;
using ZenbeLio.MatterControl.PartPreviewWindow;
using ZenbeLio.MatterControl.SlicerConfiguration;

using ZenbeLio.RenderOpenGl;

using Font = ZenbeLio.Agg.Font;
using ZenbeLio.Agg.Font;
using ZenbeLio.Agg;
using ZenbeLio.Localizations;

using MileRia.Util;
using MileRia.Widget;


namespace MileRia.View
{
    public class SelectedObjectPanelW : FlowLayoutWidget
    {
        /// <summary>
        /// Used as the section header when the selected item has no name.
        /// </summary>
        readonly string editorTitle = "Properties";

        ThemeConfig theme;
        IObject3D activeSelectedItem;
        readonly SectionWidget editorSectionWidget;
        readonly GuiWidget editorPanel;

        /// <summary>
        /// The latest values typed into each column. Only UpdateObjectMatrix reads them, when OK is
        /// pressed.
        /// </summary>
        Vector3 transV, scaleV, rotateV;
        private ImageBuffer lock_image, unlock_image;

        /// <summary>
        /// Together with percent mode this limits editing to the X scale field, and one uniform
        /// factor is applied to every axis.
        /// </summary>
        private bool maintainProportions = true;

        public UndoBuffer UndoBuffer;
        private PrinterConfig printer;


        ToggleboxField percentCheckbox;//단위 백분율 사용 체크 박스
        TextButton okButton;//경계 박스 설정 확인 버튼
        EditorSetttingColumn scaleColumn , tranlateColumn, rotateColumn;
        TextWidget titleLock, titleCheck, titleMaterial;//taitle on UIField

        WDropDownList materialDropdown;//Material dropdown
        FlowLayoutWidget colorShowWidget;//Material color panel
        private int extruderCount = 1;//printer's extruderCount

        //Material...
        public int LeftExtruder { get; private set; } = 1;
        /// <summary>
        /// RightExtruder starts at 0 and LeftExtruder at 1; OnExtruderTrainsChanged may swap them.
        /// </summary>
        public int RightExtruder { get; private set; }

        readonly string rightMaterialText = "Right";
        readonly string leftMaterialText = "Left";
        public SelectedObjectPanelW(ThemeConfig theme, PrinterConfig printer) : base(FlowDirection.LeftToRight)
        {
            this.HAnchor = HAnchor.Stretch;
            this.VAnchor = VAnchor.Top | VAnchor.Fit;
            this.Padding = 0;
            this.theme = theme;
            this.printer = printer;
            this.UndoBuffer = printer.Bed.Scene.UndoBuffer;
            this.activeSelectedItem = printer.Bed.Scene.SelectedItem;
            printer.Bed.Scene.SelectionChanged += this.OnSceneSelectionChanged;
            // Every undo-buffer change re-reads the object's size into the scale field while in
            // millimetre mode.
            printer.Bed.Scene.UndoBuffer.Changed += this.UpdateObjectText;
            LeftClipFlowLayoutWidget leftClippingContainer = new LeftClipFlowLayoutWidget()
            {
                BackgroundColor = theme.BackgroundColor,
                Padding = theme.ToolbarPadding,
                HAnchor = HAnchor.Fit,
                VAnchor= VAnchor.Fit,
            };
            editorPanel = new FlowLayoutWidget(FlowDirection.TopToBottom)
            {
                HAnchor = HAnchor.Stretch,
                VAnchor = VAnchor.Fit,
                Name = "editorPanel"
            };

            var scrollable = new ScrollableWidget(true)
            {
                HAnchor = HAnchor.Stretch,
                VAnchor = VAnchor.Stretch,
            };
            scrollable.AddChild(editorPanel);
            scrollable.ScrollArea.HAnchor = HAnchor.Stretch;

            editorSectionWidget = new SectionWidget(editorTitle, scrollable, theme, leftClippingContainer)
            {
                VAnchor = VAnchor.Stretch,
                FlowDirection = FlowDirection.TopToBottom
            };
            this.AddChild(editorSectionWidget);
            transV = new Vector3(0, 0, 0);
            scaleV = new Vector3(0, 0, 0);
            rotateV = new Vector3(0, 0, 0);

            // The rows must exist before Translate runs, because Translate writes into the widgets
            // created there.
            this.CreateEditabeRows(editorPanel);
            // The panel stays hidden until OnSceneSelectionChanged sees a selected item.
            this.Visible = false;
            Setting.LanguageWSelector.Instance.LanguageChanged += this.Translate;
            this.Translate();

        }

        public override void OnClosed(EventArgs e)
        {
            // The scene, its undo buffer and the language selector outlive the panel.
            printer.Bed.Scene.SelectionChanged -= this.OnSceneSelectionChanged;
            printer.Bed.Scene.UndoBuffer.Changed -= this.UpdateObjectText;
            Setting.LanguageWSelector.Instance.LanguageChanged -= this.Translate;
            base.OnClosed(e);
        }


        /// <summary>
        /// Assumes CreateEditabeRows has already run; every widget touched here is created there.
        /// </summary>
        public void Translate()
        {
            tranlateColumn.titleWidget.Text = "Translation".Localize();
            scaleColumn.titleWidget.Text = "Scale".Localize();
            rotateColumn.titleWidget.Text = "Rotate".Localize();
            titleLock.Text = "Proportions".Localize();
            titleCheck.Text = "Use Percentage".Localize();
            titleMaterial.Text = "Material".Localize();
            okButton.Text = "OK".Localize();
        }

        private void CreateEditabeRows(GuiWidget parent)
        {
            this.tranlateColumn = new EditorSetttingColumn("Translation".Localize(), transV, theme, "mm");
            // These handlers only record the typed values. The object itself is left alone until
            // OK is pressed.
            this.tranlateColumn.V3Field.ValueChanged += (object s, FieldChangedEventArgs e) =>
            {
                this.transV = tranlateColumn.V3Field.Vector3;

            };
            parent.AddChild(tranlateColumn);

            this.scaleColumn = new EditorSetttingColumn("Scale".Localize(), scaleV, theme, "mm");
            this.scaleColumn.V3Field.ValueChanged += (object s, FieldChangedEventArgs e) =>
            {
                scaleV = scaleColumn.V3Field.Vector3;
            };
            FlowLayoutWidget proportionsRow = new FlowLayoutWidget(FlowDirection.LeftToRight)
            {
                HAnchor = HAnchor.Stretch,
            };

            titleCheck = new TextWidget("", 0, 0, 10, Justification.Left, theme.TextColor, bold: true)
            {
                VAnchor= VAnchor.Center,
                Margin = new BorderDouble(5, 0),
                AutoExpandBoundsToText = true,
            };

            proportionsRow.AddChild(titleCheck); 
            this.percentCheckbox = new ToggleboxField(theme);
            this.percentCheckbox.Initialize(0);
            percentCheckbox.Checked = false;
            // Toggling percent mode swaps the unit label, reloads the scale values and re-applies
            // which scale axes are editable.
            this.percentCheckbox.ValueChanged += (object s, FieldChangedEventArgs e) =>
            {
                scaleColumn.SetUnitText(percentCheckbox.Checked ? "%": "mm");
                if (percentCheckbox.Checked)
                {
                    // Switching to percent resets the fields to 100 %, which leaves the model
                    // unscaled until the user edits them.
                    this.scaleColumn.V3Field.Vector3 = new ZenbeLio.VectorMath.Vector3(100, 100, 100);
                }
                else
                {
                    // Leaving percent mode puts the object's real millimetre size back into the
                    // fields.
                    this.UpdateObjectText(null, null);
                }
                this.SetScaleEnable();
            };
            proportionsRow.AddChild(percentCheckbox.Content);
            lock_image = Util.RalvonorImage.GetIcon("lock_24", theme, 20);
            unlock_image = Util.RalvonorImage.GetIcon("unlock_24", theme, 20);

            IconButton lockButton = new IconButton(lock_image, theme);
            // Each click flips the lock, shows the matching icon and updates which scale axes can
            // be edited.
            lockButton.Click += (object s, MouseEventArgs e) =>
            {
                maintainProportions = !maintainProportions;
                lockButton.SetIcon(maintainProportions ? lock_image : unlock_image);
                this.SetScaleEnable();
            };

            titleLock = new TextWidget("", 0, 0, 10, Justification.Left, theme.TextColor, bold: true)
            {
                VAnchor = VAnchor.Center,
                Margin = new BorderDouble(5, 0),
                AutoExpandBoundsToText = true,
            };
            proportionsRow.AddChild(titleLock);
            proportionsRow.AddChild(lockButton);
            this.scaleColumn.AddChild(proportionsRow);

            parent.AddChild(scaleColumn);

            this.rotateColumn = new EditorSetttingColumn("Rotate".Localize(), rotateV, theme, "°");
            this.rotateColumn.V3Field.ValueChanged += (object s, FieldChangedEventArgs e) =>
            {
                this.rotateV = rotateColumn.V3Field.Vector3;
            };
            parent.AddChild(rotateColumn);

            this.okButton = new TextButton("OK".Localize(), theme, -1)
            {
                HAnchor = HAnchor.Center,
                VAnchor = VAnchor.Absolute,
                MinimumSize = new Vector2(100, 20),
            };
            okButton.Click += (object s, MouseEventArgs e) =>
            {
                // The matrix change is routed through the scene's undo-buffer helper. The fields
                // are reset afterwards; keepSize true leaves millimetre size values untouched.
                SceneExtention.AddUndoBufferAction(printer.Bed.Scene, this.UpdateObjectMatrix);
                this.ResetEditorText(true);
            };
            parent.AddChild(okButton);

            //----- Material combobox
            FlowLayoutWidget colorRow = new FlowLayoutWidget(FlowDirection.LeftToRight)
            {
                HAnchor = HAnchor.Stretch,
                Border = new BorderDouble(0, 1, 0, 1),
                BorderColor = Color.LightGray,
                Margin = new BorderDouble(0, 0, 0, 4),
            };

            titleMaterial = new TextWidget("", 0, 0, 10, Justification.Left, theme.TextColor, bold: true)
            {
                VAnchor = VAnchor.Center,
                Margin = new BorderDouble(5, 0),
                MinimumSize = new Vector2(80, 0),
                AutoExpandBoundsToText = true,
            };
            materialDropdown = new WDropDownList("", theme, Direction.Down, 0, false)
            {
                MinimumSize = new Vector2(80, 20),
                VAnchor = VAnchor.Center,
            };

            // A dropdown change writes the chosen material onto the selected object in
            // OnMaterialSelectedIndexChanged.
            materialDropdown.SelectionChanged += this.OnMaterialSelectedIndexChanged;

            colorRow.AddChild(titleMaterial);
            colorRow.AddChild(materialDropdown);
            parent.AddChild(colorRow);

            this.colorShowWidget = new FlowLayoutWidget(FlowDirection.LeftToRight)
            {
                MinimumSize = new Vector2(50, 20),
            };

            // The swatch is wrapped in a SettingsRow so it sits in line with the material
            // dropdown.
            SettingsRow settingsRow = new SettingsRow("", null, colorShowWidget, theme);
            colorRow.AddChild(settingsRow);
         }

        /// <summary>
        /// Y and Z are disabled only when the lock is on and percent mode is active. For example,
        /// locked in millimetre mode all three axes stay editable, while locked in percent mode
        /// only X is editable.
        /// </summary>
        private void SetScaleEnable()
        {
            var otherAxesEnabled = !this.maintainProportions || !percentCheckbox.Checked;
            scaleColumn.V3Field.SetSubEnable(true, otherAxesEnabled, otherAxesEnabled);
         }

        private void OnSceneSelectionChanged(object s, EventArgs e)
        {
            // Visibility follows the selection. With nothing selected, keepSize is false, so in
            // millimetre mode the scale fields are cleared to zero.
            this.Visible = (printer.Bed.Scene.SelectedItem != null);
            this.activeSelectedItem = printer.Bed.Scene.SelectedItem;
            ResetEditorText(activeSelectedItem != null);
            UpdateObjectText(null, null);

            // The header shows the item's name, or the localized default title when the name is
            // null or empty.
            this.editorSectionWidget.Text = !string.IsNullOrEmpty(activeSelectedItem?.Name) ? activeSelectedItem.Name : editorTitle.Localize();
            // The dropdown is synced only when the index is below the current entry count, and it
            // is disabled for support objects.
            if (activeSelectedItem != null && activeSelectedItem.MaterialIndex <  materialDropdown.MenuItems.Count)
            {
                materialDropdown.CodeSetSelectedIndex(GetComboSetlectedIndex(activeSelectedItem.MaterialIndex));
                this.materialDropdown.Enabled = (activeSelectedItem.OutputType != PrintOutputTypes.Support);
            }
        }

        public void SetActiveItem(IObject3D item)
        {
        }
        /// <summary>
        /// Update object matrix transform value
        /// </summary>
        public void UpdateObjectMatrix()
        {
            if (activeSelectedItem == null)
            {
                return;
            }

            // Bounds are measured before any change, so the scale ratios compare the typed size
            // against the current size.
            var bounds = activeSelectedItem.GetAxisAlignedBoundingBox(Matrix4X4.Identity);

            // Scale and rotation are both applied about the object's centre, so it grows and turns
            // in place rather than around the origin.
            var scaleMatrix = Matrix4X4.CreateScale(GetScalingConsideringShiftKeyEdit(bounds,  scaleV));
            activeSelectedItem.Matrix = activeSelectedItem.ApplyAtBoundsCenter(scaleMatrix);

            // The fields hold degrees, and the conversion happens per axis in DegreesToRadians.
            var rotateMatrix = Matrix4X4.CreateRotation(DegreesToRadians(rotateV));
            activeSelectedItem.Matrix = activeSelectedItem.Matrix.ApplyAtPosition(activeSelectedItem.GetCenter(), rotateMatrix);
            // Placing happens before the translation is multiplied in. The typed offset therefore
            // moves the object from its placed position; for example, transV (0, 0, 5) leaves it 5
            // units above where placing put it.
            PlatingHelper.PlaceOnBed(activeSelectedItem);
            var tranlateMatrix = Matrix4X4.CreateTranslation(transV.X, transV.Y, transV.Z);
            activeSelectedItem.Matrix *= tranlateMatrix;
        }
         
        /// <summary>
        /// Shows the model's current size, rounded to 0.01 mm, but only in millimetre mode;
        /// percentages are left as they are.
        /// </summary>
        private void UpdateObjectText(object s, EventArgs e)
        {
            if (activeSelectedItem == null)
            {
                return;
            }
            var bounds = activeSelectedItem.GetAxisAlignedBoundingBox(Matrix4X4.Identity);

            if (!this.percentCheckbox.Checked)
            {
                // Rounded to two decimals for display, so 12.3456 shows as 12.35.
                var x = Math.Round(bounds.XSize, 2);
                var y = Math.Round(bounds.YSize, 2);
                var z = Math.Round(bounds.ZSize, 2);
                this.scaleColumn.V3Field.Vector3 = new ZenbeLio.VectorMath.Vector3(x, y, z);
            }
        }

        /// <summary>
        /// Rotation and translation always return to zero. Scale goes back to 100 in percent mode, or
        /// is cleared to zero in millimetre mode when keepSize is false.
        /// </summary>
        private void ResetEditorText(bool keepSize = true)
        {
            // Rotation and translation are relative offsets, so zero means the next OK leaves them
            // unchanged.
            this.rotateColumn.V3Field.Vector3 = new Vector3(0, 0, 0);
            this.tranlateColumn.V3Field.Vector3 = new Vector3(0, 0, 0);
            if (this.percentCheckbox.Checked)
            {
                this.scaleColumn.V3Field.Vector3 = new ZenbeLio.VectorMath.Vector3(100, 100, 100);
            }
            else if (!keepSize)
            {
                this.scaleColumn.V3Field.Vector3 = new ZenbeLio.VectorMath.Vector3(0, 0, 0);
            }
        }

        /// <summary>
        /// Each component is converted on its own; for example, (90, 0, 180) becomes (π/2, 0, π).
        /// </summary>
        private Vector3 DegreesToRadians(Vector3 degrees)
        {
            Vector3 radians = Vector3.Zero;
            radians.X = MathHelper.DegreesToRadians(degrees.X);
            radians.Y = MathHelper.DegreesToRadians(degrees.Y);
            radians.Z = MathHelper.DegreesToRadians(degrees.Z);
            return radians;
        }

        /// <summary>
        /// Returns a per-axis scale factor. Any axis that is not scaled stays at 1, the value of
        /// Vector3.One.
        /// </summary>
        protected Vector3 GetScalingConsideringShiftKeyEdit(AxisAlignedBoundingBox originalSelectedBounds, Vector3 newSize)
        {
            var scale = Vector3.One;
            Vector3 currentsize = originalSelectedBounds.Size;
            // In percent mode the field values are percentages, so dividing by a hundred makes 150
            // mean a scale of 1.5 on that axis.
            if (this.percentCheckbox.Checked)
            {
                currentsize = new Vector3(100, 100, 100);
            }
            if (this.maintainProportions)
            {
                // All three fields must be positive for the uniform branch; otherwise the scale
                // stays at one.
                if (newSize.X > 0 & newSize.Y > 0 && newSize.Z > 0)
                {
                    try{
                        var ratios = new List<double> { newSize.X / currentsize.X, newSize.Y / currentsize.Y, newSize.Z / currentsize.Z };
                        // Picks the ratio farthest from 1, treating a shrink by its reciprocal.
                        // For example, ratios 0.5, 1.2 and 1 rank as 2, 1.2 and 1, so 0.5 wins. In
                        // percent mode X = 150 gives 1.5 on every axis.
                        var uniformScale = ratios.OrderByDescending((axis) => axis < 1 ? 1 / axis : axis).First();
                        scale.X = scale.Y = scale.Z = uniformScale;
                    }
                    catch( Exception)
                    {
                    }
                }
            }
            else{
                // Each positive field scales its own axis. For example, a current X of 20 with 40
                // typed gives 2.0, while a field at zero leaves that axis at 1.
                if (newSize.X > 0)
                {
                    scale.X = newSize.X / currentsize.X;
                }
                if (newSize.Y > 0)
                {
                    scale.Y = newSize.Y / currentsize.Y;
                }
                if (newSize.Z > 0)
                {
                    scale.Z = newSize.Z / currentsize.Z;
                }
            }
            return scale;
        }

        //Material...

        private void SetComboMaterialItems()
        {
            // The list is rebuilt from the current printer's extruder count each time.
            this.materialDropdown.MenuItems.Clear();

            extruderCount = ApplicationController.Instance.WMachine.CurrentPrinter.ExtruderCount;
            if (this.extruderCount < 2)
            {
                this.materialDropdown.AddItem("Default".Localize());
            }
            else if (this.extruderCount == 2)
            {
                this.materialDropdown.AddItem(rightMaterialText.Localize());
                this.materialDropdown.AddItem(leftMaterialText.Localize());
            }
            else
            {
                for (int i = 0; i < this.extruderCount; i++)
                {
                    this.materialDropdown.AddItem(i.ToString());
                }
            }

            if (activeSelectedItem != null)
            {
                materialDropdown.CodeSetSelectedIndex(GetComboSetlectedIndex(activeSelectedItem.MaterialIndex));
            }
        }
        private void OnMaterialSelectedIndexChanged(object s, EventArgs e)
        {
            this.SetMaterialPanelColor(null, null);
            if (this.activeSelectedItem != null)
            {
                // The dropdown position is turned into an extruder number before it is stored on
                // the object.
                this.activeSelectedItem.MaterialIndex = GetMaterialIndex(materialDropdown.SelectedIndex);

                if (this.activeSelectedItem.Parent != null)
                {
                    this.activeSelectedItem.Parent.MaterialIndex = -1;
                }

                // Rendering switches to material view so the new assignment is visible right away.
                if (this.printer.Bed.ViewState.RenderType != RenderTypes.Materials)
                {
                    this.printer.Bed.ViewState.RenderType = RenderTypes.Materials;
                }
            }
        }

        /// <summary>
        /// Positions other than 0 and 1 map to -1.
        /// </summary>
        private int GetMaterialIndex(int comboSetlectedIndex)
        {
            switch(comboSetlectedIndex)
            {
                case 0:
                    return RightExtruder;

                case 1:
                    return LeftExtruder;

                default:
                    return -1;
            }
        }
        /// <summary>
        /// This is the reverse of GetMaterialIndex; a material index that matches neither extruder
        /// gives -1.
        /// </summary>
        private int GetComboSetlectedIndex(int materialIndex)
        {
            if (materialIndex == RightExtruder)
            {
                return 0;
            }
            else if (materialIndex == LeftExtruder)
            {
                return 1;
            }
            
            return -1;
        }

         public void OnExtruderTrainsChanged(int rightExtruder)
        {
            this.RightExtruder = rightExtruder;
            // The XOR gives the other of 0 and 1: a right extruder of 0 makes the left 1, and 1
            // makes it 0. The dropdown, material colours and swatch are then refreshed in that
            // order.
            this.LeftExtruder = rightExtruder ^ 1;
            this.SetComboMaterialItems();
            ApplicationController.Instance.MaterialRenderColors.OnExtruderTrainsChanged(rightExtruder);
            this.SetMaterialPanelColor(null, null);
        }

        /// <summary>
        /// The swatch colour is looked up by the dropdown's selected position, not by extruder
        /// number.
        /// </summary>
        public void SetMaterialPanelColor(object sender, EventArgs e)
        {
            this.colorShowWidget.BackgroundColor = ApplicationController.Instance.MaterialRenderColors.GetColorFromCombo(materialDropdown.SelectedIndex);
        }
    }
}
