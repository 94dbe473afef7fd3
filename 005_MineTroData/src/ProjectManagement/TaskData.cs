namespace MineTro.Data.ProjectManagement {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using MineTro.Extensibility;
    using MineTro.Utils;
    using System.Collections;

    public class TaskData : AttachedBaseObject{
        public static AttachedProperty PriorityProperty;
        public static AttachedProperty PercentCompleteProperty;
        public static AttachedProperty DurationProperty;
        public static AttachedProperty DurationUnitProperty;
        public static AttachedProperty StartTimeProperty;
        public static AttachedProperty EndTimeProperty;
        public static AttachedProperty AssignedResourcesProperty;

        private static AttachedProperty[] _attachedProperties;

        static TaskData () 
        {
            PriorityProperty = AttachedProperty.RegisterProperty(global::PayloadLoader.LookupString(14274), global::PayloadLoader.LookupString(14309), typeof(System.Int32), new AttachedPropertyMetadata(0));
            PercentCompleteProperty = AttachedProperty.RegisterProperty(global::PayloadLoader.LookupString(14293), global::PayloadLoader.LookupString(14320), typeof(System.Int32), new AttachedPropertyMetadata(-1));
            DurationProperty = AttachedProperty.RegisterProperty(global::PayloadLoader.LookupString(13840), global::PayloadLoader.LookupString(13851), typeof(System.Double), new AttachedPropertyMetadata(0.0));
            DurationUnitProperty = AttachedProperty.RegisterProperty(global::PayloadLoader.LookupString(13878), global::PayloadLoader.LookupString(13893), typeof(System.String), new AttachedPropertyMetadata(global::PayloadLoader.LookupString(14250)));
            StartTimeProperty = AttachedProperty.RegisterProperty(global::PayloadLoader.LookupString(13919), global::PayloadLoader.LookupString(13921), typeof(System.DateTime), new AttachedPropertyMetadata(DateTime.MinValue));
            EndTimeProperty = AttachedProperty.RegisterProperty(global::PayloadLoader.LookupString(13950), global::PayloadLoader.LookupString(13958), typeof(System.DateTime), new AttachedPropertyMetadata(DateTime.MinValue));
            AssignedResourcesProperty = AttachedProperty.RegisterProperty(global::PayloadLoader.LookupString(13981), global::PayloadLoader.LookupString(14692), typeof(System.String[]));

            _attachedProperties = new AttachedProperty[] {
                PriorityProperty,
	            PercentCompleteProperty,
                DurationProperty,
	            DurationUnitProperty,
	            StartTimeProperty,
	            EndTimeProperty,
	            AssignedResourcesProperty
            };
        }

        public TaskData (BaseObject node, XmlBackedDictionary store): base(node, store){
            UpdateLocalProperties();
        }

        public event EventHandler TaskIconChanged;

        private void SetPropertyAsDefaultLast<T>(AttachedProperty property, T value)
        {
	        if((value == null) ||  (value is ICollection && ((ICollection)value).Count == 0 ))
	        {
                XmlBackedDictionary xmlStore = DataStore as XmlBackedDictionary;
		        
		        if(xmlStore.Contains(property.XmlElementName))
		        {
			        xmlStore.RemoveValue(property.XmlElementName);
		        }
		        return;
	        }

            if (property.PropertyMetadata.DefaultValueSet)
            {
                object defaultValue = property.PropertyMetadata.DefaultValue;
                if(null != defaultValue && defaultValue.Equals(value))
                {
                    XmlBackedDictionary xmlStore = DataStore as XmlBackedDictionary;
                    if(xmlStore.Contains(property.XmlElementName))
                    {
                        xmlStore.RemoveValue(property.XmlElementName);
                    }
                    return;
                }
            }
	        
	        SetValue(property, value);
	        UpdateLocalProperties();
        }

          private void UpdateLocalProperties()
        {
	        double mul = 0;
	        string unit = DurationUnit;
	        if(unit == global::PayloadLoader.LookupString(14244))		mul=60;
	        else if(unit == global::PayloadLoader.LookupString(14252))		mul=3600;
	        else if(unit == global::PayloadLoader.LookupString(14250))			mul=60*60*24;
	        else if(unit == global::PayloadLoader.LookupString(14257))			mul=60*60*24*7;
	        else if(unit == global::PayloadLoader.LookupString(14271))		mul=60*60*24*30.5;
	        else if(unit == global::PayloadLoader.LookupString(14276))			mul=60*60*24*365;
	        TaskDurationInSeconds = Duration*mul;
        }

	    public int Priority
	    {
		    get { return GetValue<int>(PriorityProperty); }
		    set { SetPropertyAsDefaultLast(PriorityProperty, value); }
	    }

	    public int PercentComplete
	    {
		    get { return GetValue<int>(PercentCompleteProperty); }
		    set { SetPropertyAsDefaultLast(PercentCompleteProperty, value); }
	    }

	    public double Duration
	    {
		    get { return GetValue<double>(DurationProperty); }
		    set { SetPropertyAsDefaultLast(DurationProperty, value); }
	    }

	    public string DurationUnit
	    {
		    get { return GetValue<string>(DurationUnitProperty); }
		    set { SetPropertyAsDefaultLast(DurationUnitProperty, value); }
	    }

	    public DateTime StartTime
	    {
		    get { return this.GetValue<DateTime>(StartTimeProperty); }
		    set { SetPropertyAsDefaultLast(StartTimeProperty, value); }
	    }

	    public DateTime EndTime
	    {
		    get { return this.GetValue<DateTime>(EndTimeProperty); }
		    set { SetPropertyAsDefaultLast(EndTimeProperty, value); }
	    }

	    public string[] AssignedResources
	    {
		    get { return GetValue<string[]>(AssignedResourcesProperty); }
		    set { SetPropertyAsDefaultLast(AssignedResourcesProperty, value); }
	    }

	    private double _taskDurationInSeconds;
	    public double TaskDurationInSeconds
	    {
		    get { return _taskDurationInSeconds; }
		    set { _taskDurationInSeconds = value; }
	    }

        public bool IsEmptyTask() {
            XmlBackedDictionary xmlDictionary = DataStore as XmlBackedDictionary;

            foreach(AttachedProperty attachedProperty in _attachedProperties) {
                if (xmlDictionary.Contains(attachedProperty.XmlElementName)) {
                    return false;
                }
            }

            return true;
        }

        protected override void OnPropertyChanged(string name) {
	        base.OnPropertyChanged(name);

	        if(name == global::PayloadLoader.LookupString(14274) ||
	           name == global::PayloadLoader.LookupString(14293))
	        {
		        TaskIconChanged.RaiseEvent(this, EventArgs.Empty);
	        }
        }
    }
}
