/*
 * Holds one tweet: Id, title, user and timestamp are fixed at construction, while the image URL
 * and hashtag can be set later. Equality and hashing use only Id, so two instances with the same
 * Id count as one tweet in sets, dictionaries and Contains checks. CreateImageSource downloads the
 * bytes at ImageUrl synchronously and stores a decoded, frozen bitmap in ImageSource; it returns
 * early once an image is present.
 */
using System;
using System.Linq;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.IO;
using System.Net;

namespace MineTro.Presenter.Twitter
{
    public class Tweet
    {
        #region Fields

        private string id;
        private string title;
        private string user;
        private DateTime timestamp;
        private string imageUrl;
        private System.Windows.Media.ImageSource imageSource;
        private string hashtag;

        #endregion

        #region Constructor

        public Tweet(string id, string title, string user, DateTime timestamp)
        {
            Id = id;
            Title = title;
            User = user;
            Timestamp = timestamp;
        }

        #endregion

        #region Properties

        public string Id
        {
            get { return id; }
            private set { id = value; }
        }
        public string Title
        {
            get { return title; }
            private set { title = value; }
        }
        public string User
        {
            get { return user; }
            private set { user = value; }
        }
        public DateTime Timestamp
        {
            get { return timestamp; }
            private set { timestamp = value; }
        }
        public string ImageUrl
        {
            get { return imageUrl; }
            set { imageUrl = value; }
        }
        public System.Windows.Media.ImageSource ImageSource
        {
            get { return imageSource; }
            private set { imageSource = value; }
        }
        public string Hashtag
        {
            get { return hashtag; }
            set { hashtag = value; }
        }

        #endregion

        #region Base class methods

        public override bool Equals(object obj)
        {
            // Title, user, timestamp and image are ignored, so a tweet with the same Id but
            // different text compares equal.
            return obj is Tweet && (obj as Tweet).Id == Id;
        }

        public override int GetHashCode()
        {
            // Requires a non-null Id, because calling GetHashCode on a null string throws.
            return Id.GetHashCode();
        }

        #endregion

        #region Image Methods

        /// <summary>
        /// Download image from ImageUrl and create ImageSource.
        /// </summary>
        public void CreateImageSource()
        {
            // Once an image has been stored, further calls do no download.
            if (ImageSource != null) return;
            try
            {
                byte[] imageBytes;
                // DownloadData blocks the calling thread until the whole response has arrived.
                using (var client = new WebClient())
                    imageBytes = client.DownloadData(new Uri(ImageUrl));

                using (var ms = new MemoryStream(imageBytes))
                {
                    var image = new BitmapImage();
                    image.BeginInit();
                    image.StreamSource = ms;
                    // OnLoad decodes the full stream during EndInit, so the image stays valid
                    // after the MemoryStream is disposed when the using block ends.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.EndInit();
                    // Freezing makes the bitmap read-only and usable from threads other than the
                    // one that created it.
                    image.Freeze();
                    ImageSource = image;
                }
            }
            catch { }
        }

        #endregion
    }
}
