using System;
using System.Drawing;
using System.Windows.Forms;

namespace ReaderUI
{
    /// <summary>
    /// Picks the date span of the SI Live download filter (first and last day).
    /// </summary>
    public class FormSiSoapFilterDate : Form
    {
        private readonly DateTimePicker dtpStartDate;
        private readonly DateTimePicker dtpEndDate;

        public FormSiSoapFilterDate()
        {
            Text = "Filter date";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(280, 110);

            dtpStartDate = new DateTimePicker { Name = "dtpStartDate", Format = DateTimePickerFormat.Short, Location = new Point(100, 12), Width = 168 };
            dtpEndDate = new DateTimePicker { Name = "dtpEndDate", Format = DateTimePickerFormat.Short, Location = new Point(100, 40), Width = 168 };
            var btnOk = new Button { Name = "btnOk", Text = "OK", DialogResult = DialogResult.OK, Location = new Point(112, 76) };
            var btnCancel = new Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(193, 76) };
            Controls.AddRange(new Control[]
            {
                new Label { Name = "lblStartDate", Text = "Start date:", Location = new Point(12, 15), AutoSize = true },
                new Label { Name = "lblEndDate", Text = "End date:", Location = new Point(12, 43), AutoSize = true },
                dtpStartDate, dtpEndDate, btnOk, btnCancel
            });
            AcceptButton = btnOk;
            CancelButton = btnCancel;
        }

        /// <summary>First day of the filter; DateTime.MinValue (no filter) shows today.</summary>
        public DateTime StartDate
        {
            get => dtpStartDate.Value.Date;
            set => dtpStartDate.Value = value == DateTime.MinValue ? DateTime.Today : value;
        }

        public DateTime EndDate
        {
            get => dtpEndDate.Value.Date;
            set => dtpEndDate.Value = value == DateTime.MinValue ? DateTime.Today : value;
        }
    }
}
