/*
 * Lists messages in a grid bound to a BindingList, so adding to or clearing the list shows in the
 * window at once. Rows are added as messages are queued or shown, updated in place as their state
 * changes, and rebuilt from two queues.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace RaldeLia
{
    /// <summary>
    /// Debug window listing every message it is told of, one row each, with its state and exit
    /// status.
    /// </summary>
    public partial class QueueInspector : Form
    {
        private BindingList<NotifyMsgExtended> transactions = new BindingList<NotifyMsgExtended>();

        public QueueInspector()
        {
            InitializeComponent();
            transactionGrid.DataSource = transactions;
        }

        public void AddTransaction(NotifyMsg msg, TransState state)
        {
            transactions.Add(new NotifyMsgExtended(msg, state, ExitStatus.NONE));
        }

        public void UpdateTransaction(int id, DisplayType type, TransState state, ExitStatus exitCode = ExitStatus.NONE)
        {
            for (int i = 0; i < transactions.Count; i++)
            {
                // A row matches only when both Id and Type match, and every matching row is
                // updated, not just the first.
                if (transactions[i].Id == id && transactions[i].Type == type)
                {
                    transactions[i].State = state;
                    transactions[i].ExitCode = exitCode;
                    // ResetItem raises ListChanged for row i, so the bound grid rereads that row's
                    // cells.
                    transactions.ResetItem(i);
                }
            }
        }

        public void ResetData(Queue<NotifyMsg> queue1, Queue<NotifyMsg> queue2)
        {
            transactions.Clear();
            foreach (NotifyMsg msg in queue1)
                AddTransaction(msg, TransState.QUEUED);
            foreach (NotifyMsg msg in queue2)
                AddTransaction(msg, TransState.QUEUED);
        }
    }
}
