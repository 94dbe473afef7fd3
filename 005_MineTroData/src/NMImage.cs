using System;
using System.Collections.Generic;

using System.ComponentModel;
using System.Threading;
using MineTro.Utils;
using System.Xml.Linq;
using System.Windows;

namespace MineTro.Data
{
    public class NMImage : DependencyObject, INotifyPropertyChanged
    {
        private string _resourceId;
        private PropertyChangedEventHandler _handlers;
        private double _width;
        private double _height;
        private Topic _topic;
        private NMImageLocation _location;
        private string _topicId;

        public NMImage()
        {

        }

        public NMImage(XElement xelement)
        {
            XAttribute xresourceId = xelement.Attribute("resId");
            XAttribute xtopicId = xelement.Attribute("topicId");
            XAttribute xdeprecatedTopic = xelement.Attribute("topic");

            if (xresourceId != null)
                ResourceID = xresourceId.Value;
            //Import of NMap 4 Topic XML file        
            if (xelement.Name == (XName)"image")
                XmlCopyDeprecated(xelement);
        }

        public double Width
        {
            get { return _width; }
            set { _width = value; }
        }

        public double Height
        {
            get { return _height; }
            set { _height = value; }
        }

        public Topic Topic
        {
            get { return _topic; }
            internal set { _topic = value; }
        }

        public string ResourceID
        {
            get
            {
                return _resourceId;
            }
            set
            {
                if (_resourceId == null || !_resourceId.Equals(value))
                {
                    using (UndoManager.BeginGroup(Topic, "Set Image")) 
                    {
                        string tempResID = _resourceId;
                        UndoManager.Add(Topic, () => { ResourceID = tempResID; });
                        _resourceId = value;
                        OnPropertyChanged("HasImage");
                        OnPropertyChanged("ResourceID");
                    }
                }
            }
        }

        public string XmlCopy()
        {
            XElement xe = new XElement("image");
            WriteResourceId(xe);
            WriteDataDict(xe);
            return xe.ToString();
        }

        internal void WriteResourceId(XElement xe)
        {
            xe.SetAttributeValue("resId", ResourceID);
        }

       
        public static NMImage FromXmlCopy(string xml)
        {
            XElement xelement = XElement.Parse(xml);
            return new NMImage(xelement);
        }

        private void XmlCopyDeprecated(XElement xe) 
        {

            string topicid = xe.Attribute("topic").Value;
            Location = (NMImageLocation)Enum.Parse(typeof(NMImageLocation), xe.Attribute("location").Value);
            _width = (double)XmlHelper.ReadSimpleValue(typeof(double), xe.Attribute("width").Value);
            _height = (double)XmlHelper.ReadSimpleValue(typeof(double), xe.Attribute("height").Value);
            
            TopicID = topicid;
        }

        private void WriteDataDict(XElement xe)
          {
            xe.SetAttributeValue("topic", Topic.Id);
            xe.SetAttributeValue("location", Topic.GetImageLocation(this));
            xe.SetAttributeValue("width", Width);
            xe.SetAttributeValue("height", Height);
          }
        

        public NMImageLocation Location
        {
            get { return _location; }
            internal set { _location = value; }
        }

        public string TopicID
        {
            get { return _topicId; }
            internal set { _topicId = value; }
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler handler = _handlers;
                PropertyChangedEventHandler newHandler, comp;
                do
                {
                    newHandler = (PropertyChangedEventHandler) Delegate.Combine(comp = handler, value);
                    handler = Interlocked.CompareExchange(ref _handlers, newHandler, comp);
                } while (handler != comp);
            }
            remove
            {
                PropertyChangedEventHandler handler = _handlers;
                PropertyChangedEventHandler newHandler, comp;
                do
                {
                    newHandler = (PropertyChangedEventHandler) Delegate.Remove(comp = handler, value);
                    handler = Interlocked.CompareExchange(ref _handlers, newHandler, comp);
                } while (handler != comp);
            }
        }

        protected virtual void OnPropertyChanged(string name)
        {
            if (_handlers != null)
                _handlers(this, new PropertyChangedEventArgs(name));
        }

        public bool HasImage
        {
            get
            {
                return ResourceID != null;
            }
        }

        public static double MinWidth
        {
            get { return 32; }
        }
        public static double DefaultWidth
        {
            get { return 64; }
        }
    }
}
