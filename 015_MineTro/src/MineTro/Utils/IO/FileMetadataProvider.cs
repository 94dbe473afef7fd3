/*
 * Reads the summary properties of a file opened through DSOFile into a FileMetadata object and can
 * write them back. The constructor opens the file and fills Metadata at once, Save writes the
 * current Metadata object to the file, and Dispose closes the underlying document.
 */
using System;
using System.Text;
using DSOFile;
using System.Collections.Generic;

namespace MineTro.Utils.IO
{
  public class FileMetadataProvider : IDisposable
  {
    #region Local Variables

    private OleDocumentPropertiesClass _documentProperties;
    private FileMetadata _metaData;
    #endregion

    #region ctor
    public FileMetadataProvider(string filePath)
    {
      _documentProperties = new OleDocumentPropertiesClass();
      _documentProperties.Open(filePath, false, dsoFileOpenOptions.dsoOptionDefault);
      _metaData = new FileMetadata();
      PopulateMetadataFromDocumentProperties();
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Keywords are stored as one semicolon-separated string: "a;b" becomes the list ["a", "b"],
    /// and a null value becomes an empty list.
    /// </summary>
    private void PopulateMetadataFromDocumentProperties()
    {
      _metaData.Title = _documentProperties.SummaryProperties.Title;
      _metaData.Subject = _documentProperties.SummaryProperties.Subject;
      _metaData.Category = _documentProperties.SummaryProperties.Category;

      
      string keyWords = _documentProperties.SummaryProperties.Keywords;
      if (keyWords != null)
      {
        _metaData.KeyWords = new List<string>(_documentProperties.SummaryProperties.Keywords.Split(new char[1] { ';' }));
      }
      else
      {
        _metaData.KeyWords = new List<string>();
      }
      
      _metaData.Author = _documentProperties.SummaryProperties.Author;
      // RevisionNumber is read here but is not written back by SaveMetadataToDocumentProperties.
      _metaData.RevisionNumber = _documentProperties.SummaryProperties.RevisionNumber;
    }

    private void SaveMetadataToDocumentProperties()
    {
      _documentProperties.SummaryProperties.Title = _metaData.Title;

      _documentProperties.SummaryProperties.Subject = _metaData.Subject;

      _documentProperties.SummaryProperties.Category = _metaData.Category;

      StringBuilder sb = new StringBuilder();
      // Joins the keywords with ';' and no leading separator, so ["a", "b"] is stored as "a;b".
      foreach (string keyWord in _metaData.KeyWords)
      {
        if (sb.Length > 0)
          sb.AppendFormat(";{0}", keyWord);
        else
          sb.Append(keyWord);
      }

      _documentProperties.SummaryProperties.Keywords = sb.ToString();

      _documentProperties.SummaryProperties.Author = _metaData.Author;
    }
    #endregion

    #region Public Methods

    public FileMetadata Metadata
    {
      get { return _metaData; }
      // Replacing the object changes what Save writes; properties changed later on the old object
      // are not saved.
      set
      {
        if (_metaData != value)
        {
          _metaData = value;
        }
      }
    }

    public void Save()
    {
      SaveMetadataToDocumentProperties();
      _documentProperties.Save();
    }
    #endregion

    #region IDisposable Members

    /// <summary>
    /// Changes reach the file only through Save. The field is set to null, so a second Dispose call
    /// does nothing.
    /// </summary>
    public void Dispose()
    {
      if (_documentProperties != null)
      {
        _documentProperties.Close(false);
        _documentProperties = null;
      }
    }

    #endregion
  }
}
