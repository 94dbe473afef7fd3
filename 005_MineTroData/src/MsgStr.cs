// The texts of the older document model (NM* classes), read from MsgStr.resx like the rest of MsgStr.
namespace MineTro.Data
{
    internal partial class MsgStr
    {
        internal static string Branch {
            get {
                return MsgStr.ResourceManager.GetString("Branch", Culture);
            }
        }

        internal static string ChangeX {
            get {
                return MsgStr.ResourceManager.GetString("ChangeX", Culture);
            }
        }

        internal static string CreateAdornment {
            get {
                return MsgStr.ResourceManager.GetString("CreateAdornment", Culture);
            }
        }

        internal static string CreateBranch {
            get {
                return MsgStr.ResourceManager.GetString("CreateBranch", Culture);
            }
        }

        internal static string CreateLinkedGraphic {
            get {
                return MsgStr.ResourceManager.GetString("CreateLinkedGraphic", Culture);
            }
        }

        internal static string Custom {
            get {
                return MsgStr.ResourceManager.GetString("Custom", Culture);
            }
        }

        internal static string Document {
            get {
                return MsgStr.ResourceManager.GetString("Document", Culture);
            }
        }

        internal static string eMail {
            get {
                return MsgStr.ResourceManager.GetString("eMail", Culture);
            }
        }

        internal static string Grafting {
            get {
                return MsgStr.ResourceManager.GetString("Grafting", Culture);
            }
        }

        internal static string ImageFiles {
            get {
                return MsgStr.ResourceManager.GetString("ImageFiles", Culture);
            }
        }

        internal static string Layouting {
            get {
                return MsgStr.ResourceManager.GetString("Layouting", Culture);
            }
        }

        internal static string LocalFile {
            get {
                return MsgStr.ResourceManager.GetString("LocalFile", Culture);
            }
        }

        internal static string Map {
            get {
                return MsgStr.ResourceManager.GetString("Map", Culture);
            }
        }

        internal static string MindMap_Title {
            get {
                return MsgStr.ResourceManager.GetString("MindMap_Title", Culture);
            }
        }

        internal static string MineTroFile {
            get {
                return MsgStr.ResourceManager.GetString("MineTroFile", Culture);
            }
        }

        internal static string MineTroUrl {
            get {
                return MsgStr.ResourceManager.GetString("MineTroUrl", Culture);
            }
        }

        internal static string New_Branch {
            get {
                return MsgStr.ResourceManager.GetString("New_Branch", Culture);
            }
        }

        internal static string New_Text_Attachment {
            get {
                return MsgStr.ResourceManager.GetString("New_Text_Attachment", Culture);
            }
        }

        internal static string Resize {
            get {
                return MsgStr.ResourceManager.GetString("Resize", Culture);
            }
        }

        internal static string Url {
            get {
                return MsgStr.ResourceManager.GetString("Url", Culture);
            }
        }
    }
}
