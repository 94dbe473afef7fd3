namespace MineTro.MediaLibrary
{
   /// <summary>
   /// Types of media available in the media library
   /// </summary>
   public enum MediaType
   {
      Adornment,
      Image,
      BackgroundImage      
   }
}
