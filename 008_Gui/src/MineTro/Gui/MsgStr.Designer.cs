namespace MineTro.Gui
{
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class MsgStr
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal MsgStr()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager Resources
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager tempg = new global::System.Resources.ResourceManager(global::ResourceStrings.GetDecodedString(26426), typeof(MsgStr).Assembly);

                    resourceMan = tempg;
                }

                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get

            {
                return resourceCulture;
            }

            set
            {
                resourceCulture = value;
            }
        }

        internal static string ResourceString01
        {
            get
            {
                return Resources.GetString(global::ResourceStrings.GetDecodedString(26414), resourceCulture);
            }
        }

        internal static string ResourceString02
        {
            get
            {
                return Resources.GetString(global::ResourceStrings.GetDecodedString(26453), resourceCulture);
            }
        }

        internal static string ResourceString03
        {
            get
            {
                return Resources.GetString(global::ResourceStrings.GetDecodedString(26463), resourceCulture);
            }
        }

        internal static string ResourceString04
        {
            get
            {
                return Resources.GetString(global::ResourceStrings.GetDecodedString(26440), resourceCulture);
            }
        }

        internal static string ResourceString05
        {
            get
            {
                return Resources.GetString(global::ResourceStrings.GetDecodedString(26489), resourceCulture);
            }
        }

        internal static string ResourceString06
        {
            get
            {
                return Resources.GetString(global::ResourceStrings.GetDecodedString(26478), resourceCulture);
            }
        }

        internal static string ResourceString07
        {
            get
            {
                return Resources.GetString(global::ResourceStrings.GetDecodedString(26507), resourceCulture);
            }
        }

        internal static string ResourceString08
        {
            get
            {
                return Resources.GetString(global::ResourceStrings.GetDecodedString(26546), resourceCulture);
            }
        }

        internal static string ResourceString09
        {
            get
            {
                return Resources.GetString(global::ResourceStrings.GetDecodedString(26548), resourceCulture);
            }
        }

        internal static string ResourceString10
        {
            get
            {
                return Resources.GetString(global::ResourceStrings.GetDecodedString(26542), resourceCulture);
            }
        }

        internal static string ResourceString11
        {
            get
            {
                return Resources.GetString(global::ResourceStrings.GetDecodedString(26586), resourceCulture);
            }
        }

        internal static string ResourceString12
        {
            get
            {
                return Resources.GetString(global::ResourceStrings.GetDecodedString(26560), resourceCulture);
            }
        }

        internal static string ResourceString13
        {
            get
            {
                return Resources.GetString(global::ResourceStrings.GetDecodedString(26572), resourceCulture);
            }
        }

        internal static string ResourceString14
        {
            get
            {
                return Resources.GetString(global::ResourceStrings.GetDecodedString(26617), resourceCulture);
            }
        }

        internal static string ResourceString15
        {
            get
            {
                return Resources.GetString(global::ResourceStrings.GetDecodedString(26607), resourceCulture);
            }
        }

        internal static string ResourceString16
        {
            get
            {
                return Resources.GetString(global::ResourceStrings.GetDecodedString(26141), resourceCulture);
            }
        }

        internal static string ResourceString17
        {
            get
            {
                return Resources.GetString(global::ResourceStrings.GetDecodedString(26126), resourceCulture);
            }
        }

        internal static string ResourceString18
        {
            get
            {
                return Resources.GetString(global::ResourceStrings.GetDecodedString(25374), resourceCulture);
            }
        }

        internal static string ResourceString19
        {
            get
            {
                return Resources.GetString(global::ResourceStrings.GetDecodedString(26167), resourceCulture);
            }
        }

        internal static string ResourceString20
        {
            get
            {
                return Resources.GetString(global::ResourceStrings.GetDecodedString(26144), resourceCulture);
            }
        }

        internal static string ResourceString21
        {
            get
            {
                return Resources.GetString(global::ResourceStrings.GetDecodedString(26155), resourceCulture);
            }
        }

        internal static string ResourceString22
        {
            get
            {
                return Resources.GetString(global::ResourceStrings.GetDecodedString(26177), resourceCulture);
            }
        }

        internal static string ResourceString23
        {
            get
            {
                return Resources.GetString(global::ResourceStrings.GetDecodedString(26226), resourceCulture);
            }
        }

        internal static string ResourceString24
        {
            get
            {
                return Resources.GetString(global::ResourceStrings.GetDecodedString(26228), resourceCulture);
            }
        }

        internal static string ResourceString25
        {
            get
            {
                return Resources.GetString(global::ResourceStrings.GetDecodedString(26236), resourceCulture);
            }
        }
    }
}
