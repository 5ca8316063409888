/*
 * Builds a fixed-size 360 by 110 message dialog. InitializeComponent lays out the label and the
 * form first. The constructor then sets the caption and text, and adds either Yes and No buttons
 * or a single OK button. Each button closes the modal dialog with its own DialogResult.
 */
using System.Drawing;
using System.Windows.Forms;
namespace ZenneVio.RenmeVex.Controls
{
    using ZenneVio.RenmeVex.Utils;

    /// <summary>
    /// A small fixed-size message dialog with an OK button, or Yes and No buttons.
    /// </summary>
    public class FrmDialog : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label labText;

        public FrmDialog(string caption, string text, Utils.Common.MyDialogType type)
        {
            InitializeComponent();
            this.Text = caption;
            labText.Text = text;
            if (type == Utils.Common.MyDialogType.YesNo)
            {
                // Yes sits left of No at the same height, and neither is set as AcceptButton.
                AddButton("&Yes", DialogResult.Yes, 192);
                AddButton("&No", DialogResult.No, 273);
            }
            else
            {
                // OK takes the No button's slot at x=273 and becomes AcceptButton, so Enter
                // confirms it.
                this.AcceptButton = AddButton("OK", DialogResult.OK, 273);
            }
        }

        /// <summary>
        /// The look of the firmware messages.
        /// </summary>
        public void Change2FirmwareStyle()
        {
            this.BackColor = Color.LightSteelBlue;
        }

        private Button AddButton(string text, DialogResult result, int left)
        {
            Button button = new Button();
            button.Text = text;
            button.DialogResult = result;
            // A y of 76 puts every button below the label, which spans y 12 to 68.
            button.Location = new Point(left, 76);
            button.Size = new Size(75, 23);
            this.Controls.Add(button);
            return button;
        }

        private void InitializeComponent()
        {
            this.labText = new System.Windows.Forms.Label();
            this.SuspendLayout();
            this.labText.Location = new System.Drawing.Point(12, 12);
            this.labText.Name = "labText";
            this.labText.Size = new System.Drawing.Size(336, 56);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(360, 110);
            this.Controls.Add(this.labText);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmDialog";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
        }
    }
}
