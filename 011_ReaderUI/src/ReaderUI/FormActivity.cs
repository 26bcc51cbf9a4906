using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GaldaVio;

namespace ReaderUI
{
    /// <summary>
    /// Activity window: lists each card read-out and punch the main window reports (its
    /// DisplayActivity event), newest on top.
    /// </summary>
    public class FormActivity : Form
    {
        private readonly ListView lstVwActivity;
        private FormMain _mainForm;

        public FormActivity()
        {
            Text = "Activity";
            ClientSize = new Size(520, 300);
            StartPosition = FormStartPosition.CenterParent;
            lstVwActivity = new ListView { Name = "lstVwActivity", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
            lstVwActivity.Columns.Add("Time", 80);
            lstVwActivity.Columns.Add("Card", 90);
            lstVwActivity.Columns.Add("Event", 60);
            lstVwActivity.Columns.Add("Punches", 270);
            Controls.Add(lstVwActivity);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            _mainForm = Application.OpenForms.OfType<FormMain>().FirstOrDefault();
            if (_mainForm != null)
                _mainForm.DisplayActivity += _mainForm_DisplayActivity;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (_mainForm != null)
                _mainForm.DisplayActivity -= _mainForm_DisplayActivity;
            base.OnFormClosed(e);
        }

        private void _mainForm_DisplayActivity(object sender, GaldavioDataEventArgs e)
        {
            // Radio read-outs are reported from the reader's thread.
            if (InvokeRequired)
            {
                BeginInvoke(new Action<object, GaldavioDataEventArgs>(_mainForm_DisplayActivity), sender, e);
                return;
            }

            if (e.HasCards)
            {
                foreach (GaldavioCard card in e.Cards.Where(card => card != null))
                    _addRow(e, card.Siid, string.Join(", ", card.ControlPunchList.Select(punch => punch.CodeNumber.ToString())));
            }
            if (e.HasPunchData)
            {
                foreach (CardPunchData punch in e.PunchData)
                    _addRow(e, punch.Siid, string.Format("{0} {1:HH:mm:ss}", punch.CodeNumber, punch.PunchDateTime));
            }
        }

        private void _addRow(GaldavioDataEventArgs e, string card, string punches)
        {
            var item = new ListViewItem(new[] { e.ReadoutDateTime.ToString("HH:mm:ss"), card, e.EventId, punches });
            lstVwActivity.Items.Insert(0, item);
        }
    }
}
