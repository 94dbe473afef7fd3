namespace MineTro.MediaLibrary.Data
{
   /// <summary>
   /// The element types.
   /// </summary>
   
   public enum ElementType
   {
      Adornment,
      Image,
      BackgroundImage      
   }
}
