/*
 * Batches requests for a serialized copy of a document. RequireDocumentCopy records a callback for
 * each document and sender, then arranges or restarts one shared delayed task. That task runs
 * _preview_CopyDocument, which saves each pending document once and hands the bytes to its
 * callbacks. Both methods lock on the task object that guards the pending table.
 */
using MineTro.Data;
using MineTro.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Threading;

namespace MineTro.Gui
{
    public class DocumentCopyManager
    {
        public delegate void DocumentCopyCallback(object sender, byte[] documentCopy);
        private DocumentCopyManager() { }

        //Берем документ, сендера и отдаем сендеру копию, когда можем
        public static void RequireDocumentCopy(Document document, object sender, DocumentCopyCallback callback)
        {
            lock (delayExecutor)
            {
                if (!toSave.ContainsKey(document))
                {
                    toSave.Add(document, new Dictionary<object, DocumentCopyCallback>());
                }
                Dictionary<object, DocumentCopyCallback> subscribersList = toSave[document];
                // A sender that asks again for the same document replaces its earlier callback, so
                // it is called once, with the latest callback.
                if (subscribersList.ContainsKey(sender))
                {
                    subscribersList[sender] = callback;
                }
                else
                {
                    subscribersList.Add(sender, callback);
                }
                // A repeated request before the task runs restarts its wait, so a burst of
                // requests leads to one save per document.
                if (!delayExecutor.IsTaskArranged)
                {
                    delayExecutor.ExecuteTask(new Action(_preview_CopyDocument));
                }
                else
                {
                    //timer update
                    delayExecutor.ResetWaitTimer();
                }
            }
        }

        static void _preview_CopyDocument()
        {
            lock (delayExecutor)
            {
                foreach (Document document in toSave.Keys)
                {
                    // Each document is saved once, and every subscriber to it receives the same
                    // array instance.
                    byte[] buffer;
                    using (MemoryStream ms = new MemoryStream())
                    {
                        document.SaveDocument(ms);
                        buffer = ms.ToArray();
                    }
                    Dictionary<object, DocumentCopyCallback> subscribersList = toSave[document];
                    foreach (object sender in subscribersList.Keys)
                    {
                        subscribersList[sender](sender, buffer);
                    }
                }
                // Emptying the table lets the next request arrange a new task.
                toSave.Clear();
            }
        }

        private static Dictionary<Document, Dictionary<object, DocumentCopyCallback>> toSave = new Dictionary<Document, Dictionary<object, DocumentCopyCallback>>();
        /// <summary>
        /// One task serves all documents and is also the lock object; it runs at idle priority with
        /// 2000 passed as the wait.
        /// </summary>
        private static DispatcherTask delayExecutor = new DispatcherTask(DispatcherPriority.ApplicationIdle, 2000);
    }
}
