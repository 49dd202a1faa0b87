/*
 * Starts a BackgroundWorker wired to caller handlers that disposes itself after completion, and
 * builds a polling wait on top of it.
 */
using System;
using System.ComponentModel;

namespace Evdeza.WPF.Common.Helpers
{
    public static class BackgroundWorkerkHelper
    {
        public static BackgroundWorker StartNew(DoWorkEventHandler pDoWork, RunWorkerCompletedEventHandler pWorkerCompleted = null, ProgressChangedEventHandler pProgressChanged = null)
        {
            // Cancellation is enabled so callers can stop the returned worker with CancelAsync,
            // which WaitWhile's loop checks.
            var bgWorker = new BackgroundWorker { WorkerSupportsCancellation = true };

            if (pDoWork != null) bgWorker.DoWork += pDoWork;
            // The caller's completion handler runs first, then the worker disposes itself, so the
            // returned instance should not be reused after completion.
            bgWorker.RunWorkerCompleted += (sender, args) =>
            {
                pWorkerCompleted?.Invoke(sender, args);
                ((BackgroundWorker)sender).Dispose();
            };

            if (pProgressChanged != null)
            {
                // Progress reporting is switched on only with a handler; without one,
                // ReportProgress throws.
                bgWorker.WorkerReportsProgress = true;
                bgWorker.ProgressChanged += pProgressChanged;
            }

            bgWorker.RunWorkerAsync();
            return bgWorker;
        }

        public static BackgroundWorker WaitWhile(Func<bool> pWhileFunc, RunWorkerCompletedEventHandler pOnExit)
        {
            // The predicate runs at least once on the worker thread, looping until it returns
            // false or cancellation is requested, then pOnExit runs.
            return StartNew(pDoWork: (sender, args) =>
            {
                bool waitWhile;
                do
                {
                    waitWhile = pWhileFunc.Invoke();
                } while (waitWhile && !((BackgroundWorker)sender).CancellationPending);
            }, pWorkerCompleted: pOnExit);
        }
    }
}
