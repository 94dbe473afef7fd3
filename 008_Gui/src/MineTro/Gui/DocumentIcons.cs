/*
 * Supplies the small bitmaps drawn next to map nodes, such as hyperlink badges, has-text and
 * screenwriter markers, branch expand and collapse markers, priority digits and checkbox states.
 * Each image is read from an embedded resource named "MineTro.GUI.DocumentIcons." plus a file name
 * and is built on first request, then kept. Tinted icons are made by GetImage(Color, colored,
 * overlay), which colours a base picture and lays an untinted overlay on it, with the tint taken
 * from the owning document's defaults. Per-instance images and the per-colour hyperlink caches are
 * released by Dispose; the priority and percentage images are static, shared by every instance,
 * and are not released there.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using MineTro.Data;
using System.Drawing;
using System.Reflection;

namespace MineTro.GUI
{
    public class DocumentIcons : IDisposable
    {
        /// <summary>
        /// The document that supplies default tint colours; it is set once in the constructor and
        /// never null.
        /// </summary>
        private NMMapsDoc document;            
        private Bitmap allocatedResources1;
        private Bitmap allocatedResources2;
        private Bitmap screenWriter;
        private Bitmap hasText;
        private Bitmap branchHiddenLevel;
        private Bitmap branchHiddenManual;
        private Bitmap branchHide;
        private static Bitmap[] priorities;
        private static Bitmap percentageCompleteOverlay;
        /// <summary>
        /// One cache per hyperlink type, keyed by the final tint colour, so each type and colour
        /// pair is composed only once.
        /// </summary>
        private Dictionary<Color, Bitmap> hyperlinkImageDictionaryFile = new Dictionary<Color, Bitmap>();
        private Dictionary<Color, Bitmap> hyperlinkImageDictionaryUrl = new Dictionary<Color, Bitmap>();
        private Dictionary<Color, Bitmap> hyperlinkImageDictionaryMinetroDocumentUrl = new Dictionary<Color, Bitmap>();
        private Dictionary<Color, Bitmap> hyperlinkImageDictionaryMinetroDocumentFile = new Dictionary<Color, Bitmap>();
        private Dictionary<Color, Bitmap> hyperlinkImageDictionaryMail = new Dictionary<Color, Bitmap>();


        /// <summary>
        /// Throws ArgumentNullException for a null document, because the lazy properties call into
        /// it without checking.
        /// </summary>
        public DocumentIcons(NMMapsDoc doc)
        {
            if (doc == null)
              throw new ArgumentNullException();
            document = doc;
        }
        public NMMapsDoc Document
        {
            get
            {
                return document;
            }
        }


        /// <summary>
        /// Every cached instance bitmap is disposed, so images handed out earlier become unusable
        /// afterwards, and callers must not dispose them themselves. The dictionaries are emptied
        /// so a later GetHyperlinkImage call rebuilds its entries instead of returning a disposed
        /// bitmap.
        /// </summary>
        public void Dispose()
        {
            if (hasText != null)
                hasText.Dispose();

            Dictionary<Color, Bitmap>[] collectionDictionaries =
            {
                hyperlinkImageDictionaryFile,
                hyperlinkImageDictionaryMail,
                hyperlinkImageDictionaryMinetroDocumentFile,
                hyperlinkImageDictionaryMinetroDocumentUrl,
                hyperlinkImageDictionaryUrl
            };

            foreach (Dictionary<Color, Bitmap> d in collectionDictionaries)
            {
                foreach (Bitmap b in d.Values)
                {
                    if (b != null)
                        b.Dispose();
                }
                d.Clear();
            }            

            if (screenWriter != null)
                screenWriter.Dispose();

            if (branchHiddenLevel != null)
                branchHiddenLevel.Dispose();

            if (branchHiddenManual != null)
                branchHiddenManual.Dispose();

            if (branchHide != null)
                branchHide.Dispose();

            if (allocatedResources1 != null)
                allocatedResources1.Dispose();

            if (allocatedResources2 != null)
                allocatedResources2.Dispose();
        }


        /// <summary>
        /// Loads a plain, untinted embedded image from the assembly that defines DocumentIcons. The
        /// static priority and percentage properties use this, so their resources must live in that
        /// assembly.
        /// </summary>
        protected static Bitmap GetImage(string name)
        {
            Assembly asm = typeof(DocumentIcons).Assembly;
            return new Bitmap(asm.GetManifestResourceStream
                ("MineTro.GUI.DocumentIcons." + name));
        }


        /// <summary>
        /// Uses GetType().Assembly, so in a subclass defined elsewhere the two resources are looked
        /// up in that subclass's assembly.
        /// </summary>
        protected Bitmap GetImage(Color c, string colored, string overlay)
        {
            Assembly asm = GetType().Assembly;

            using(Bitmap col = new Bitmap(
                asm.GetManifestResourceStream(
                    "MineTro.GUI.DocumentIcons." + colored)
                ))
            {
            using(Bitmap over = new Bitmap(
                asm.GetManifestResourceStream
                    ("MineTro.GUI.DocumentIcons." + overlay)
                ))
            {

            // The result is one pixel wider and taller than the overlay, and both layers are drawn
            // at (1,1), which leaves a one-pixel transparent strip along the top and left.
            Bitmap res = new Bitmap(over.Width + 1, over.Height + 1);

            using(System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(res))
            {
                // A new ColorMatrix is the identity, so an empty colour leaves the base image
                // unchanged. Otherwise each channel is scaled by the colour's share of 255. For
                // example, a tint of (255,128,0) gives factors 1.0, about 0.502 and 0, which turns
                // a white base pixel into (255,128,0).
                ColorMatrix colMatrix = new ColorMatrix();
                if (!c.IsEmpty)
                {
                    colMatrix.Matrix00 = ((float)c.R / (float)255);
                    colMatrix.Matrix11 = ((float)c.G / (float)255);
                    colMatrix.Matrix22 = ((float)c.B / (float)255);
                }

                using (ImageAttributes attrs = new ImageAttributes())
                {
                attrs.SetColorMatrix(colMatrix);

                g.DrawImage(col, new Rectangle(new Point(1, 1), col.Size),
                    0, 0, col.Width, col.Height, GraphicsUnit.Pixel, attrs);
                }
                // The overlay is drawn after the tinted base and without attributes, so it keeps
                // its own colours on top.
                g.DrawImage(over, new Rectangle(new Point(1, 1), over.Size),
                    0, 0, over.Width, over.Height, GraphicsUnit.Pixel);
                return res;
            }

           }}
        }

        /// <summary>
        /// Maps each link type to the document's default colour. For any other value it returns
        /// Color.Empty, which later produces an untinted image.
        /// </summary>
        private Color GetDefaultHyperlinkColor4Type(NMHyperlinkLinkType type)
        {
            switch (type)
            {
                case NMHyperlinkLinkType.File:
                    return document.HyperlinkFileImageDefaultColor();
                case NMHyperlinkLinkType.Url:
                    return document.HyperlinkURLImageDefaultColor();
                case NMHyperlinkLinkType.MineTroDocumentUrl:
                    return document.HyperlinkNMURLImageDefaultColor();
                case NMHyperlinkLinkType.MineTroDocumentFile:
                    return document.HyperlinkNMFileImageDefaultColor();
                case NMHyperlinkLinkType.EMail:
                    return document.HyperlinkMailImageDefaultColor();
                default:
                    return Color.Empty;
            }
        }


        /// <param name="color">Empty for default color</param>
        public Bitmap GetHyperlinkImage(NMHyperlinkLinkType hType, Color color)
        {
            // An empty colour is swapped for the type's default before the cache lookup, so a
            // caller passing Empty and a caller passing that default colour share one bitmap. Keys
            // compare with Color equality, which also compares named-colour state. Color.Red and
            // FromArgb(255,0,0) therefore get separate entries.
            if (color == Color.Empty)
            {
                color = GetDefaultHyperlinkColor4Type(hType);
            }


            switch (hType)
            {
                case NMHyperlinkLinkType.File:
                    if (!hyperlinkImageDictionaryFile.ContainsKey(color))
                    {
                        hyperlinkImageDictionaryFile[color] = 
                            GetImage(
                            color, "HyperlinkBGImage.png", "HyperlinkFileOverlayImage.png");
                    }

                    return hyperlinkImageDictionaryFile[color];
                case NMHyperlinkLinkType.Url:
                    if (!hyperlinkImageDictionaryUrl.ContainsKey(color))
                    {
                        hyperlinkImageDictionaryUrl[color] = GetImage(color, "HyperlinkBGImage.png", "HyperlinkURLOverlayImage.png");
                    }

                    return hyperlinkImageDictionaryUrl[color];
                case NMHyperlinkLinkType.MineTroDocumentUrl:
                    if (!hyperlinkImageDictionaryMinetroDocumentUrl.ContainsKey(color))
                    {
                        hyperlinkImageDictionaryMinetroDocumentUrl[color] = GetImage(color, "HyperlinkBGImage.png", "HyperlinkNMURLOverlayImage.png");
                    }

                    return hyperlinkImageDictionaryMinetroDocumentUrl[color];
                case NMHyperlinkLinkType.MineTroDocumentFile:
                    if (!hyperlinkImageDictionaryMinetroDocumentFile.ContainsKey(color))
                    {
                        hyperlinkImageDictionaryMinetroDocumentFile[color] = GetImage(color, "HyperlinkBGImage.png", "HyperlinkNMFileOverlayImage.png");
                    }

                    return hyperlinkImageDictionaryMinetroDocumentFile[color];
                case NMHyperlinkLinkType.EMail:
                    if (!hyperlinkImageDictionaryMail.ContainsKey(color))
                    {
                        // Mail links are the only type with their own base image; the other four
                        // share HyperlinkBGImage.png and differ only by overlay.
                        hyperlinkImageDictionaryMail[color] = GetImage(color, "HyperlinkMailImage.png", "HyperlinkMailOverlayImage.png");
                    }

                    return hyperlinkImageDictionaryMail[color];
                // An unrecognised link type gets no image, and nothing is cached for it.
                default:
                    return null;
            }
        }

        public Bitmap AllocatedResourcesSingle
        {
            get
            {
                if (allocatedResources1 == null)
                    allocatedResources1 =
                        GetImage("AllocatedResources1.png"); 
                return allocatedResources1;
            }
        }

        public Bitmap AllocatedResourcesMultiple
        {
            get
            {
                if (allocatedResources2 == null)
                    allocatedResources2 =
                        GetImage("AllocatedResources2.png"); 
                return allocatedResources2;
            }
        }

        public Bitmap ScreenWriter
        {
            get
            {
                // The tint comes from the document when the image is first built. If the
                // document's default changes later, the cached image keeps the old colour until
                // this object is disposed.
                if (screenWriter == null)
                    screenWriter =
                        GetImage(
                            document.HasScreenwriterTextImageDefaultColor(),
                            "HasTextIndicator.png",
                            "HasSWOverlayImage.png");
                return screenWriter;
            }
        }

        public Bitmap GetCategory(string category)
        {
            // Every category gets the same cached has-text image.
            return HasText;
        }

        public Bitmap HasText
        {
            get
            {
                if (hasText == null)
                    hasText = GetImage(
                            document.HasTextImageDefaultColor(),
                            "HasTextIndicator.png",
                            "HasTextIndicatorOverlay.png"
                        );
                return hasText;
            }
        }

        public Bitmap BranchHiddenLevel
        {
            get
            {
                // BranchHiddenLevel and BranchHiddenManual use the same two resources and differ
                // only in the document colour used to tint them.
                if (branchHiddenLevel == null)
                    branchHiddenLevel = GetImage(
                            document.BranchHiddenLevelImageDefaultColor(),
                            "ExpandContractImage.png", 
                            "ExpandOverlayImage.png"
                        );
                return branchHiddenLevel;
            }
        }

        public Bitmap BranchHiddenManual
        {
            get
            {
                if (branchHiddenManual == null)
                    branchHiddenManual = GetImage(
                            document.BranchHiddenManualImageDefaultColor(),
                            "ExpandContractImage.png",
                            "ExpandOverlayImage.png"
                    );
                return branchHiddenManual;
            }
        }

        public Bitmap BranchHide
        {
            get
            {
                if (branchHide == null)
                    branchHide =
                        GetImage(
                            document.BranchHideImageDefaultColor(),
                            "ExpandContractImage.png",
                            "ContractOverlayImage.png"
                        );
                return branchHide;
            }
        }

        public static Bitmap CheckBoxMixed
        {
            get
            {
                return MsgStr.CheckMixed;
            }
        }

        public static Bitmap CheckBoxChecked
        {
            get
            {
                return MsgStr.CheckBoxChecked;
            }
        }

        public static Bitmap CheckBoxUnchecked
        {
            get
            {
                return MsgStr.CheckBoxUnchecked;
            }
        }



        public static Bitmap GetPriorityImage(int priority)
        {
            // Only priorities 1 to 9 have images; anything else, including 0 and negative values,
            // returns null before any loading happens.
            if (priority < 1 || priority > 9)
                return null;

            // The first valid call loads all nine images at once into the static array. Index i
            // holds "(i+1).png", so priority 3 reads index 2, which holds "3.png".
            if (priorities == null)
            {
                priorities = new Bitmap[9];

                for (int i = 0; i < 9; i++)
                {
                    priorities[i] = GetImage((i + 1) + ".png");
                }
            }

            return priorities[priority - 1];
        }

        public static Bitmap PercentageCompleteOverlay
        {
            get
            {
                if (percentageCompleteOverlay == null)
                    percentageCompleteOverlay = GetImage("PercentageCompleteOverlayImage.png"); 
                return percentageCompleteOverlay;
            }
        }
    }
}
