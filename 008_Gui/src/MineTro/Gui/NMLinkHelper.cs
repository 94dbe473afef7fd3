/*
 * Follows a topic link. Internal links focus their target topic; other links are resolved to a URL
 * and opened in a browser after the user confirms.
 */
using MineTro.Data;
using MineTro.Extensibility;
using MineTro.Gui.Controls;
using MineTro.Utils;
using System;
using System.IO;
using MineTro;
using System.Windows;

namespace MineTro.Gui
{
    public static class NMLinkHelper
    {
        public static void NavigateToLink(NMLink link, TopicNode owner, IApplicationContext context)
        {
            if (link == null) throw new ArgumentNullException("link");
            if (owner == null) throw new ArgumentNullException("owner");
            if (context == null) throw new ArgumentNullException("context");

            if(link.IsInternalHyperlink)
            {
                var target = link.GetInternalLinkTarget(owner);
                // If the target no longer resolves, a message is shown and nothing is changed.
                if(target == null)
                {
                    MessageBox.Show(Application.Current.MainWindow, MessageDefinitions.TargetTopicMessage.Localize(), "Message".Localize(), MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                // Expanding the ancestors and focusing the topic both happen inside one undo group
                // named Follow Link.
                using (context.Document.BeginUndoGroup("Follow Link"))
                {
                    if (target.IsHidden)
                    {
                        // Parents are expanded in the order ParentHierarchy yields them, stopping
                        // after the first one that is itself visible.
                        foreach (var pnode in target.ParentHierarchy)
                        {
                            pnode.IsExpanded = true;

                            if (!pnode.IsHidden)
                            {
                                break;
                            }
                        }
                    }

                    context.FocusOnTopic(target);
                }
            }
            else
            {
                var url = link.Url;
                if(link.IsRelativeLink && owner != null && owner.Document != null && !owner.Document.DocumentSourcePath.IsNullOrEmpty())
                {
                    url = Path.Combine(Path.GetDirectoryName(owner.Document.DocumentSourcePath), url);
                }
                if(NMLink.IsMostLikelyIncompleteWebUrl(link.Url))
                {
                    url = "http://" + link.Url;
                }
                // Nothing opens unless QueryOpenLink returns true.
                if (OpenLinkWarningMessage.QueryOpenLink(url))
                {
                    Shell.OpenWebBrowser(url);
                }
            }
        }
    }
}
