/*
 * Builds a Theme from an existing map, and builds a sample map from a Theme. CreateSimpleTheme
 * samples styles from representative topics: the root chain, the first floating subtopic, the
 * shallowest callout, the first link line, the first two boundaries and the root's notes text.
 * Where a kind of topic is missing, it falls back to clones of the map's current theme or of the
 * root style. ConvertNodeToThemeNodeStyle recurses down one representative child per level to form
 * a ChildrenDefaultStyle chain, which EnsureMaximalTopicTreeDepth can pad or cut.
 * CreateShowcaseMap goes the other way, using AddSubTopicsWithStyle to grow three subtopics per
 * level and nest under the middle one. The class keeps no state between calls.
 */
namespace MineTro.Data {
    using System.Linq;
    using System.Windows;
    using System.Xml.Linq;

    /// <summary>
    /// Helper class for logic related to themes.
    /// </summary>
    public static class ThemeHelper {
        /// <summary>
        /// The theme that a new theme starts from: the program's default theme.
        /// </summary>
        public static Theme This {
            get { return Theme.DefaultTheme; }
        }

        #region Private

        /// <summary>
        /// Creates the theme node styles based on the theme to find the node closest to a given theme.
        /// </summary>
        /// <param name="node">The node whose styles need to find its closest corresponding styles in the theme.</param>
        /// <returns>Closest corresponding style for the node.</returns>
        public static TopicNodeStyle CreateThemeStyle(TopicNode node) {
            // The cast uses "as", so a theme style of another type comes back as null rather than
            // throwing.
            return node.View.TopicNodeStyle.CreateThemeStyle() as TopicNodeStyle;
        }

        /// <summary>
        /// Creates the simple theme from a map, in the simple theme a basic of
        /// theme is implemented.
        /// </summary>
        /// <param name="map"> The map.</param>
        /// <param name="ensureDepth"> The ensure depth.</param>
        /// <returns> The theme matching the color sets.</returns>
        public static Theme CreateSimpleTheme(Map map, int? ensureDepth = null) {
            TopicNode root = map.RootTopic;

            // This is passed as the inherit argument, so the root's own style gets no CalloutStyle
            // from a nearby callout; nodes below the root are still converted with inheritance on.
            bool childrenDefaultStyleWasNull = false;
            TopicNodeStyle rootStyle =
                ThemeHelper.ConvertNodeToThemeNodeStyle(root, childrenDefaultStyleWasNull);
            // A root without children yields no chain, so the current theme's level-one style is
            // cloned in; the floating and callout steps below clone from it.
            if (rootStyle.ChildrenDefaultStyle == null) {
                rootStyle.ChildrenDefaultStyle = map.Theme.RootTopicStyle.ChildrenDefaultStyle.Clone() as TopicNodeStyle;
            }

            // Worked example with ensureDepth 2 on a chain that stops at level 1: level 1 gains a
            // clone of itself as level 2, and level 2's children style is left null.
            if (ensureDepth.HasValue) {
                ThemeHelper.EnsureMaximalTopicTreeDepth(rootStyle, ensureDepth.Value);
            }

            TextStyle notesTextStyle = ThemeHelper.ExtractNotesTextStyleFromTopicNode(root);

            TopicNodeStyle floatingStyle = null;
            // Only the root's direct subtopics are searched, and the first floating one wins.
            TopicNode floatingTopicNode = root.SubTopics.FirstOrDefault((t) => t.IsFloatingTopic);
            if (floatingTopicNode != null) {
                floatingStyle =
                    ThemeHelper.ConvertNodeToThemeNodeStyle(floatingTopicNode);
                if (floatingStyle.ColoringModeStyle == null) {
                    floatingStyle.ColoringModeStyle = rootStyle.ColoringModeStyle.Clone() as ColoringModeStyle;
                }

                if (floatingStyle.ChildrenDefaultStyle == null) {
                    floatingStyle.ChildrenDefaultStyle = rootStyle.ChildrenDefaultStyle.Clone() as TopicNodeStyle;
                }
            }
            else {
                // With no floating topic, floating topics simply look like the root.
                floatingStyle = rootStyle.Clone() as TopicNodeStyle;
            }

            // Sorting by level picks the shallowest callout in the whole tree; OrderBy is stable,
            // so ties keep AllTopicNodes order.
            TopicNode calloutTopicNode =
                root.AllTopicNodes.Where((t) => t.IsCallout).OrderBy((t) => t.Level).FirstOrDefault();
            TopicNodeStyle calloutStyle = null;
            if (calloutTopicNode != null) {
                calloutStyle =
                    ThemeHelper.ConvertNodeToThemeNodeStyle(calloutTopicNode);
                if (calloutStyle.ColoringModeStyle == null) {
                    calloutStyle.ColoringModeStyle = rootStyle.ColoringModeStyle.Clone() as ColoringModeStyle;
                }
            }
            else {
                // The theme's callout look is kept, but its coloring mode always comes from the
                // sampled root so colors stay consistent with the map.
                calloutStyle = map.Theme.CalloutStyle.Clone() as TopicNodeStyle;
                calloutStyle.ColoringModeStyle = rootStyle.ColoringModeStyle.Clone() as ColoringModeStyle;
            }

            if (calloutStyle.ChildrenDefaultStyle == null) {
                if (calloutStyle.ColoringModeStyle == null) {
                    calloutStyle.ColoringModeStyle = rootStyle.ColoringModeStyle.Clone() as ColoringModeStyle;
                }
                // Starts at level 1 and steps down at most twice. With a chain root, L1, L2, L3 it
                // stops at L3; with only L1 it stays at L1. Callout children borrow that style.
                TopicNodeStyle t = rootStyle.ChildrenDefaultStyle;
                for (int i = 0; i < 2 && t.ChildrenDefaultStyle != null; t = t.ChildrenDefaultStyle, i++) {
                }

                calloutStyle.ChildrenDefaultStyle = t.Clone() as TopicNodeStyle;
            }

            // Only the first link line is sampled; the current theme's link line style stays if
            // the map has none.
            TopicNode linkLineTopic = map.LinkLines.FirstOrDefault();
            LineStyle linkLineStyle = map.Theme.LinkLineStyle.Clone() as LineStyle;

            if (linkLineTopic != null) {
                linkLineStyle = linkLineTopic.View.TopicNodeStyle.LineStyle.CreateThemeStyle() as LineStyle;
            }

            // Boundaries are ordered by level so the two shallowest become the first and second
            // boundary styles.
            TopicNode[] boundaryTopicNodes =
                root.AllTopicNodes.Where((t) => t.IsBoundary).OrderBy((t) => t.Level).ToArray();
            TopicNodeStyle boundarystyle1;
            TopicNodeStyle boundarystyle2;
            if (boundaryTopicNodes.Length == 0) {
                boundarystyle1 = map.Theme.BoundaryStyle1.Clone() as TopicNodeStyle;
                boundarystyle2 = map.Theme.BoundaryStyle2.Clone() as TopicNodeStyle;
            }
            else {
                boundarystyle1 = ThemeHelper.CreateThemeStyle(boundaryTopicNodes[0]);
                if (boundaryTopicNodes.Length > 1) {
                    boundarystyle2 = ThemeHelper.CreateThemeStyle(boundaryTopicNodes[1]);
                }
                else {
                    // A single boundary is duplicated so both boundary styles are set.
                    boundarystyle2 = boundarystyle1.Clone() as TopicNodeStyle;
                }
            }

            // Fonts and colors are cloned from the map, so later edits to the theme do not reach
            // the map's sets.
            Theme theme = new Theme() { RootTopicStyle = rootStyle, FloatingTopicStyle = floatingStyle, CalloutStyle = calloutStyle, LinkLineStyle = linkLineStyle, FontSet = map.FontSet.Clone(), ColorSet = map.ColorSet.Clone(), BackgroundStyle = map.BackgroundStyle.CreateThemeStyle() as FillStyle, BoundaryStyle1 = boundarystyle1, BoundaryStyle2 = boundarystyle2, NotesStyle = notesTextStyle };

            return theme;
        }

        /// <summary>
        /// Reads the text style from the notes/text child of the topic's Notes element, the shape
        /// CreateShowcaseMap writes. Without notes it returns a fresh TextStyle.
        /// </summary>
        private static TextStyle ExtractNotesTextStyleFromTopicNode(TopicNode node) {
            TextStyle style = new TextStyle();

            if (node.Topic.Notes != null && node.Topic.Notes.HasElements) {
                if (node.Topic.Notes.Element(XName.Get("notes")).Element("text") != null) {
                    TextStyle.SetTextStyleFromText(style, node.Topic.Notes.Element(XName.Get("notes")).Element("text"));
                }
            }

            return style;
        }

        /// <summary>
        /// depth counts levels below the given style. Walking down, a missing level before depth is
        /// filled with a clone of the level above, and the link below level depth is set to null.
        /// Depth 0 therefore strips every children style.
        /// </summary>
        private static void EnsureMaximalTopicTreeDepth(TopicNodeStyle style, int depth) {
            int i = 0;
            while (true) {
                if (style.ChildrenDefaultStyle == null) {
                    if (i >= depth) {
                        break;
                    }

                    style.ChildrenDefaultStyle = style.Clone() as TopicNodeStyle;
                }
                else if (i >= depth) {
                    style.ChildrenDefaultStyle = null;
                    break;
                }

                style = style.ChildrenDefaultStyle;
                i++;
            }
        }

        /// <summary>
        /// Creates the theme node style.
        /// </summary>
        /// <param name="node"> The node.</param>
        /// <param name="inhirit"> The inhirit.</param>
        /// <returns> A newly constructed theme node style.</returns>
        private static TopicNodeStyle ConvertNodeToThemeNodeStyle(TopicNode node, bool inhirit = true) {
            // With inhirit set, a callout is looked for first among the node's own subtopics, then
            // among the children of each subtopic of the node's parent. The first one found
            // becomes this level's CalloutStyle.
            TopicNodeStyle style = ThemeHelper.CreateThemeStyle(node);

            if (inhirit) {
                TopicNode childNode =
                node.SubTopics.FirstOrDefault((t) => t.IsCallout);
                if (childNode == null && node.ParentTopicNode != null) {
                    foreach (TopicNode c in node.ParentTopicNode.SubTopics) {
                        childNode = c.Children.FirstOrDefault((t) => t.IsCallout);
                        if (childNode != null) {
                            break;
                        }
                    }
                }

                if (childNode != null) {
                    style.CalloutStyle =
                        ThemeHelper.ConvertNodeToThemeNodeStyle(childNode);
                }
            }

            // The representative child is the first child that has children of its own, else the
            // first child. This makes the chain follow a branch that goes deeper, and it ends at a
            // leaf.
            TopicNode d = node.Children.FirstOrDefault((t) => t.HasChildren);

            if (d == null) {
                d = node.Children.FirstOrDefault();
            }

            // Recursion depth equals the length of that branch, and every deeper call converts
            // with inheritance on.
            if (d != null) {
                style.ChildrenDefaultStyle =
                    ThemeHelper.ConvertNodeToThemeNodeStyle(d);
            }

            return style;
        }

        /// <summary>
        /// Used to create a show case map used to generate the simple theme.
        /// </summary>
        /// <param name="theme"> The theme.</param>
        /// <param name="simple"> The simple.</param>
        /// <param name="addTopicNotesInstructions"> The add topic notes instructions.</param>
        /// <returns> The show case map used to generate the simple theme.</returns>
        public static Map CreateShowcaseMap(Theme theme, bool simple = false, bool addTopicNotesInstructions = false) {
            // The root gets its subtopics from the theme's chain. The callout is added next,
            // carrying sample descendants unless simple is set.
            Map map = new Map(ThemeHelper.CreateTopicNode(theme.RootTopicStyle));
            bool success = map.RootTopic.AddTopicNode(ThemeHelper.CreateCallout(theme.CalloutStyle, !simple));

            // Ensures three levels along the middle branch even when the theme's chain is shorter.
            ThemeHelper.AddSubTopics(map);

            if (addTopicNotesInstructions) {
                XElement notesText = new XElement("text");
                // Stored as add/notes/text, the same path ExtractNotesTextStyleFromTopicNode
                // reads.
                notesText.Value = LocalizeStringExtension.Localize("$NotesModeAddMainTopic");
                XElement content = new XElement("add");
                XElement notes = new XElement("notes");
                notes.Add(notesText);
                content.Add(notes);
                map.RootTopic.Topic.Notes = content;
            }

            // Index 1 is the root's second child; it and its own second child each get a boundary,
            // so both boundary styles appear in the sample.
            TopicNode callout = map.RootTopic.Children.ToArray()[1];
            callout.SubTopics.Add(new TopicNode() { TopicNodeType = TopicNodeType.Boundary, Topic = new Topic() });
            TopicNode calloutChild = callout.Children.ToArray()[1];
            calloutChild.SubTopics.Add(new TopicNode() { TopicNodeType = TopicNodeType.Boundary, Topic = new Topic() });
            TopicNode floatingTopic = ThemeHelper.CreateFloatingTopic(theme.FloatingTopicStyle, !simple);
            // A fixed manual offset places the floating topic apart from the laid-out tree.
            floatingTopic.View.ManualLocation = new Point(100, -80);
            map.RootTopic.AddTopicNode(floatingTopic);
            // Links the root to its last child, and the link line is marked automatic.
            TopicNode linkLine = TopicNode.CreateLinkLine(map.RootTopic, map.RootTopic.Children.Last());
            linkLine.LinkLineData.IsAutomaticLinkLine = true;

            return map;
        }

        private static void AddSubTopics(Map map) {
            TopicNode n = map.RootTopic;
            // Each pass adds three localized placeholder subtopics only where a node has no
            // children. It then moves to the second child, so every level along the way needs at
            // least two children.
            for (int level = 0; level < 3; level++) {
                if (n.Children.IsEmpty()) {
                    for (int i = 0; i < 3; i++) {
                        TopicNode t =
                            new TopicNode(LocalizeStringExtension.Localize("$SimpleStyleSubTopic"));
                        bool success = n.AddTopicNode(t);
                    }
                }

                n = n.Children.ToArray()[1];
            }
        }

        private static TopicNode CreateTopicNode(TopicNodeStyle style) {
            TopicNode node = new TopicNode(LocalizeStringExtension.Localize("$StyleRootTopic"));

            ThemeHelper.AddSubTopicsWithStyle(node, style.ChildrenDefaultStyle);

            return node;
        }

        /// <summary>
        /// The node is typed as a callout. Its sample children come from the style's
        /// ChildrenDefaultStyle chain.
        /// </summary>
        private static TopicNode CreateCallout(TopicNodeStyle style, bool addDescendants = true) {
            TopicNode topicnode = new TopicNode(LocalizeStringExtension.Localize("$StyleReference"))
                                      {
                                          TopicNodeType =
                                              TopicNodeType
                                              .
                                              Callout
                                      };

            TopicNode node = topicnode;
            if (addDescendants) {
                ThemeHelper.AddSubTopicsWithStyle(node, style.ChildrenDefaultStyle);
            }

            return node;
        }

        private static TopicNode CreateFloatingTopic(TopicNodeStyle style, bool addDescendants = true) {
            TopicNode topicnode = new TopicNode(LocalizeStringExtension.Localize("$StyleFloatingTopic"))
                                      {
                                          TopicNodeType =
                                              TopicNodeType
                                              .
                                              FloatingTopic
                                      };

            TopicNode node = topicnode;
            if (addDescendants) {
                ThemeHelper.AddSubTopicsWithStyle(node, style.ChildrenDefaultStyle);
            }

            return node;
        }

        /// <summary>
        /// Adds three placeholders for the level that style describes. Only the middle one
        /// recurses, when a deeper level exists, and only it gets a callout for this level's
        /// CalloutStyle. With chain L1, L2 under the root, the root gets three children, the middle
        /// gets three more, and nesting stops there.
        /// </summary>
        private static void AddSubTopicsWithStyle(TopicNode node, TopicNodeStyle style) {
            if (style == null) {
                return;
            }

            for (int i = 0; i < 3; i++) {
                TopicNode t = new TopicNode(LocalizeStringExtension.Localize("$SimpleStyleSubTopic"));

                bool success = node.AddTopicNode(t);

                if (i == 1 && style.ChildrenDefaultStyle != null) {
                    ThemeHelper.AddSubTopicsWithStyle(t, style.ChildrenDefaultStyle);

                    if (style.CalloutStyle != null) {
                        t.AddTopicNode(ThemeHelper.CreateCallout(style.CalloutStyle));
                    }
                }
            }
        }

        #endregion //Private
    }
}
