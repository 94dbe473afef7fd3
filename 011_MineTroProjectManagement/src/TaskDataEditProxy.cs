/*
 * Presents the task data of the selected topics as one set of bindable WPF values, so that one
 * editor can show and change priority, percent complete, duration, start and end across several
 * tasks at once. A selection change rebuilds the task set and subscribes to each task's
 * PropertyChanged. Each value property is then recomputed from the tasks, together with a Same
 * flag that says whether all tasks agree, and HasMultipleValues sums up those flags. Edits in the
 * other direction go through EditProxyPropertyChanged, which writes the new value to every task
 * inside one undo group. The isDataUpdating flag separates the two directions, so a value
 * refreshed from the tasks is not written back to them.
 */
using System;
using System.Windows;
using MineTro.Extensibility;
using MineTro.Utils;
using System.Collections.Generic;
using System.Reflection;
using MineTro.Extensibility.ObjectModel;
using MineTro.Data.ProjectManagement;
using System.Linq;
using MineTro.Data;
using MineTro.Wpf.Controls;
using IUndoSource = MineTro.Utils.IUndoSource;

namespace MineTro.ProjectManagement
{
    public class TaskDataEditProxy : DependencyObject
    {
        /// <summary>
        /// Each value property is paired with a Same flag; only the value properties carry
        /// EditProxyPropertyChanged, so edits to them are pushed to the tasks, while the flags are
        /// plain state set by the refresh code.
        /// </summary>
        public static DependencyProperty PriorityProperty = DependencyProperty.Register("Priority", typeof(int), typeof(TaskDataEditProxy), new PropertyMetadata(0, new PropertyChangedCallback(EditProxyPropertyChanged)));
        public static DependencyProperty SamePriorityProperty = DependencyProperty.Register("SamePriority", typeof(bool), typeof(TaskDataEditProxy), new PropertyMetadata(false));

        public static DependencyProperty PercentCompleteProperty = DependencyProperty.Register("PercentComplete", typeof(int), typeof(TaskDataEditProxy), new PropertyMetadata(0, new PropertyChangedCallback(EditProxyPropertyChanged)));
        public static DependencyProperty SamePercentCompleteProperty = DependencyProperty.Register("SamePercentComplete", typeof(bool), typeof(TaskDataEditProxy), new PropertyMetadata(false));

        public static DependencyProperty DurationProperty = DependencyProperty.Register("Duration", typeof(string), typeof(TaskDataEditProxy), new PropertyMetadata("0", new PropertyChangedCallback(EditProxyPropertyChanged)));
        public static DependencyProperty SameDurationProperty = DependencyProperty.Register("SameDuration", typeof(bool), typeof(TaskDataEditProxy), new PropertyMetadata(false));

        /// <summary>
        /// The DateTime.Now default is evaluated once, when the class registers its properties, and
        /// is replaced when UpdateMetadata first runs from the constructor.
        /// </summary>
        public static DependencyProperty StartTimeProperty = DependencyProperty.Register("StartTime", typeof(DateTime), typeof(TaskDataEditProxy), new PropertyMetadata(DateTime.Now, new PropertyChangedCallback(EditProxyPropertyChanged)));
        public static DependencyProperty SameStartTimeProperty = DependencyProperty.Register("SameStartTime", typeof(bool), typeof(TaskDataEditProxy), new PropertyMetadata(false));

        public static DependencyProperty EndTimeProperty = DependencyProperty.Register("EndTime", typeof(DateTime), typeof(TaskDataEditProxy), new PropertyMetadata(DateTime.Now, new PropertyChangedCallback(EditProxyPropertyChanged)));
        public static DependencyProperty SameEndTimeProperty = DependencyProperty.Register("SameEndTime", typeof(bool), typeof(TaskDataEditProxy), new PropertyMetadata(false));

        public static DependencyProperty UndoSourceProperty = DependencyProperty.Register("UndoSource", typeof(IUndoSource), typeof(TaskDataEditProxy));

        /// <summary>
        /// Starts as true; UpdateDataManager then sets it from whether the selection yields at
        /// least one task.
        /// </summary>
        public static DependencyProperty HasEditTargetProperty = DependencyProperty.Register("HasEditTarget", typeof(bool), typeof(TaskDataEditProxy), new PropertyMetadata(true));
        public static DependencyProperty HasMultipleValuesProperty = DependencyProperty.Register("HasMultipleValues", typeof(bool), typeof(TaskDataEditProxy), new PropertyMetadata(false));

        public static DependencyProperty ResourcesSelectionProxyProperty = DependencyProperty.Register("ResourcesSelectionProxy", typeof(ResourceSelectionEditProxy), typeof(TaskDataEditProxy));

        public int Priority
        {
            get { return (int)GetValue(PriorityProperty); }
            set { SetValue(PriorityProperty, value); }
        }
        public bool SamePriority
        {
            get { return (bool)GetValue(SamePriorityProperty); }
            set { SetValue(SamePriorityProperty, value); }
        }
        public int PercentComplete
        {
            get { return (int)GetValue(PercentCompleteProperty); }
            set { SetValue(PercentCompleteProperty, value); }
        }
        public bool SamePercentComplete
        {
            get { return (bool)GetValue(SamePercentCompleteProperty); }
            set { SetValue(SamePercentCompleteProperty, value); }
        }
        public string Duration
        {
            get { return (string)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }
        public bool SameDuration
        {
            get { return (bool)GetValue(SameDurationProperty); }
            set { SetValue(SameDurationProperty, value); }
        }
        public DateTime StartTime
        {
            get { return (DateTime)GetValue(StartTimeProperty); }
            set { SetValue(StartTimeProperty, value); }
        }
        public bool SameStartTime
        {
            get { return (bool)GetValue(SameStartTimeProperty); }
            set { SetValue(SameStartTimeProperty, value); }
        }
        public DateTime EndTime
        {
            get { return (DateTime)GetValue(EndTimeProperty); }
            set { SetValue(EndTimeProperty, value); }
        }
        public bool SameEndTime
        {
            get { return (bool)GetValue(SameEndTimeProperty); }
            set { SetValue(SameEndTimeProperty, value); }
        }

        public IUndoSource UndoSource
        {
            get { return (IUndoSource)GetValue(UndoSourceProperty); }
            set { SetValue(UndoSourceProperty, value); }
        }

        public bool HasEditTarget
        {
            get { return (bool)GetValue(HasEditTargetProperty); }
            set { SetValue(HasEditTargetProperty, value); }
        }

        public bool HasMultipleValues
        {
            get { return (bool)GetValue(HasMultipleValuesProperty); }
            set { SetValue(HasMultipleValuesProperty, value); }
        }

        public ResourceSelectionEditProxy ResourcesSelectionProxy
        {
            get { return (ResourceSelectionEditProxy)GetValue(ResourcesSelectionProxyProperty); }
            set { SetValue(ResourcesSelectionProxyProperty, value); }
        }

        /// <summary>
        /// Shared static callback for the value properties; it passes a change on to the instance
        /// only while isDataUpdating is false, that is, when the change did not come from the
        /// refresh code.
        /// </summary>
        private static void EditProxyPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TaskDataEditProxy proxy = (TaskDataEditProxy)sender;
            if (proxy.isDataUpdating) return;
            proxy.OnEditPropertyChanged(e.Property.Name, e.NewValue);
        }

        private IApplicationContext _ApplicationContext;
        private IApplicationContext applicationContext
        {
            get { return _ApplicationContext; }
            set { _ApplicationContext = value; }
        }
        /// <summary>
        /// The tasks being edited, one TaskData for each qualifying selected topic; every read and
        /// write loop in this class runs over it.
        /// </summary>
        private IEnumerable<TaskData> _DataManager;
        private IEnumerable<TaskData> DataManager
        {
            get { return _DataManager; }
            set { _DataManager = value; }
        }
        /// <summary>
        /// True while values are copied from the tasks into the properties;
        /// EditProxyPropertyChanged ignores changes during that time.
        /// </summary>
        private bool isDataUpdating;

        /// <summary>
        /// The context must be stored before UpdateDataManager runs, because the refresh reads its
        /// selection; the resource proxy is created last, after the first task set and its values
        /// are in place.
        /// </summary>
        public TaskDataEditProxy(IApplicationContext applicationContext)
        {
            this.applicationContext = applicationContext;

            this.applicationContext.Selection.SelectedTopicNodesChanged += new EventHandler(Selection_SelectedTopicNodesChanged);
            UpdateDataManager();

            ResourcesSelectionProxy = new ResourceSelectionEditProxy(applicationContext);
        }

        /// <summary>
        /// Moves the PropertyChanged subscription from the old task set to the new one, so only
        /// current tasks trigger refreshes, then recomputes every value.
        /// </summary>
        private void UpdateDataManager(IEnumerable<TaskData> newDataManager)
        {
            if (DataManager != null)
            {
                DataManager.ForEach(process => process.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(OnDataPropertyChanged));
            }
            // The undo source comes from the first selected node, whether or not that node passed
            // the topic filter that built the task set.
            UndoSource = applicationContext.Selection.SelectedTopicNodes.FirstOrDefault() as IUndoSource;
            DataManager = newDataManager;
            DataManager.ForEach(process => process.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnDataPropertyChanged));
            // An empty task set gives false here; the loops then run zero times and leave default
            // values with every Same flag true.
            HasEditTarget = DataManager.Count() > 0;
            UpdateValue();
        }

        /// <summary>
        /// Refreshes the four reflected properties and the duration first, then derives the summary
        /// flag from the fresh Same flags, so the summary has to come last.
        /// </summary>
        private void UpdateValue()
        {
            HasMultipleValues = false;
            UpdateMetadata(PriorityProperty);
            UpdateMetadata(PercentCompleteProperty);
            UpdateMetadata(StartTimeProperty);
            UpdateMetadata(EndTimeProperty);
            UpdateDuration();
            UpdateHasMultipleValued();
        }
        /// <summary>
        /// Duration differs from the other values because a task stores it as a number plus a unit,
        /// and two tasks match only when both parts agree. Example: tasks of 2 in unit U and 3 in
        /// unit U stop the loop at the second task, which gives the text for 2 U with SameDuration
        /// false.
        /// </summary>
        private void UpdateDuration()
        {
            bool result = true;
            string currentDurationUnit = string.Empty;
            double currentDuration = 0;
            foreach (TaskData data in DataManager)
            {
                // A task with an empty unit, met before any unit has been found, is not counted;
                // the next task's values are taken instead.
                if (string.IsNullOrEmpty(currentDurationUnit))
                {
                    currentDurationUnit = data.DurationUnit;
                    currentDuration = data.Duration;
                    continue;
                }
                if (currentDurationUnit != data.DurationUnit)
                {
                    result = false;
                    break;
                }
                if (currentDuration != data.Duration)
                {
                    result = false;
                    break;
                }
            }
            // The previous flag is restored rather than cleared, because UpdateDataManager calls
            // this path while it already holds isDataUpdating true.
            bool wasUpdating = isDataUpdating;
            isDataUpdating = true;
            try
            {
                Duration = DurationEditor.GetDurationStringValue(currentDuration, currentDurationUnit);
                SameDuration = result;
            }
            finally
            {
                isDataUpdating = wasUpdating;
            }
        }
        /// <summary>
        /// True as soon as any of the five Same flags is false, that is, when at least one field
        /// differs across the tasks.
        /// </summary>
        private void UpdateHasMultipleValued()
        {
            var props = new[] { SamePriorityProperty, SamePercentCompleteProperty, SameDurationProperty, SameStartTimeProperty, SameEndTimeProperty };
            bool result = false;
            foreach (var prop in props)
            {
                if ((bool)GetValue(prop) == false)
                {
                    result = true;
                    break;
                }
            }
            HasMultipleValues = result;
        }
        /// <summary>
        /// Writes one edit to every current task. Nothing is written unless the first selected node
        /// is a TopicNode, and that node also anchors the undo group, so the whole multi-task
        /// change is undone as one step.
        /// </summary>
        private void OnEditPropertyChanged(string propertyName, object value)
        {
            if (applicationContext == null) return;

            TopicNode topicNode = applicationContext.Selection.SelectedTopicNodes.FirstOrDefault() as TopicNode;
            if (topicNode != null)
            {
                using (var group = UndoManager.BeginGroup(topicNode))
                {
                    // The duration text carries both a number and a unit, so DurationEditor splits
                    // it and both task fields are set.
                    if (propertyName == "Duration")
                    {
                        foreach (TaskData taskData in DataManager)
                        {
                            taskData.Duration = DurationEditor.GetDurationValue(value.ToString());
                            taskData.DurationUnit = DurationEditor.GetDurationUnit(value.ToString());
                        }
                        SameDuration = true;
                    }
                    else
                    {
                        // Reflection maps the dependency property name to the TaskData property
                        // with the same name, so each value property that has the callback needs
                        // such a TaskData property, with a type that accepts the new value.
                        PropertyInfo pi = typeof(TaskData).GetProperty(propertyName);

                        foreach (TaskData taskData in DataManager)
                            pi.SetValue(taskData, value, null);

                        // After this loop all tasks hold the new value, so the matching Same flag
                        // is set to true without a recount.
                        this.GetType().GetProperty("Same" + propertyName).SetValue(this, true, null);
                    }
                }
            }
        }
        /// <summary>
        /// Finds the common value of one property across the tasks and treats a default value as
        /// not yet set: the first non-default value is kept, and Same stays true only if all tasks
        /// are equal. Example: priorities 0 then 3 give Priority 3 with SamePriority false; 3 and 3
        /// give 3 with true; an empty task set gives the default with true.
        /// </summary>
        private void UpdateMetadata(DependencyProperty property)
        {
            object currentValue = property.PropertyType.GetDefaultValue();

            PropertyInfo pi = typeof(TaskData).GetProperty(property.Name);
            object firstValue = currentValue;
            bool allSame = true;
            bool firstTime = true;
            foreach (TaskData taskData in DataManager)
            {
                // While only default values have been seen, each task's value replaces firstValue;
                // after the first task, a non-default value at this point means the tasks differ.
                if (firstValue == null || firstValue.Equals(property.PropertyType.GetDefaultValue()))
                {
                    firstValue = pi.GetValue(taskData, null);
                    if (!firstTime)
                        allSame = firstValue == null || firstValue.Equals(property.PropertyType.GetDefaultValue());
                }
                else if (firstValue.Equals(pi.GetValue(taskData, null)) == false)
                {
                    // A mismatch with the value already found settles the result, so the loop
                    // stops.
                    allSame = false;
                    break;
                }
                firstTime = false;
            }

            bool wasUpdating = isDataUpdating;
            isDataUpdating = true;
            try
            {
                SetValue(property, firstValue);
                // The flag is found by name, so each property passed in needs a public partner
                // named Same followed by its own name.
                this.GetType().GetProperty("Same" + property.Name).SetValue(this, allSame, null);
            }
            finally
            {
                isDataUpdating = wasUpdating;
            }
        }
        /// <summary>
        /// Refreshes only the field that changed on a task: the name is mapped to a public static
        /// field named after it with Property appended, and a task property without such a field is
        /// ignored.
        /// </summary>
        void OnDataPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            
            FieldInfo fi = this.GetType().GetField(e.PropertyName + "Property", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
            if (fi == null) return;

            // Duration goes to UpdateDuration because its value combines two task fields.
            if (e.PropertyName == "Duration")
            {
                UpdateDuration();
            }
            else
            {
                DependencyProperty pro = (DependencyProperty)fi.GetValue(null);
                UpdateMetadata(pro);
            }
            UpdateHasMultipleValued();
        }
        void Selection_SelectedTopicNodesChanged(object sender, EventArgs e)
        {
            UpdateDataManager();
        }
        /// <summary>
        /// Rebuilds the task set from the selection, keeping only default, floating and callout
        /// topics that have a Topic; isDataUpdating stays true throughout, so copied values are not
        /// written back, and it is cleared at the end.
        /// </summary>
        private void UpdateDataManager()
        {
            try
            {
                isDataUpdating = true;
                var topicNodes = applicationContext.Selection.SelectedTopicNodes.Where(n => (n.IsDefaultTopicType || n.IsFloatingTopic || n.IsCallout) && n.Topic != null);
                var datas = topicNodes.Select(n => (n.Topic as Topic).TaskData);

                UpdateDataManager(datas);
            }
            finally
            {
                isDataUpdating = false;
            }
        }
        /// <summary>
        /// name must match a property that has a public Same partner; otherwise GetProperty returns
        /// null and the call throws.
        /// </summary>
        internal void UpdateSameProperty(string name)
        {
            this.GetType().GetProperty("Same" + name).SetValue(this, true, null);
        }
        /// <summary>
        /// Tasks without a start or end (DateTime.MinValue) are skipped; the others get end minus
        /// start, converted into the task's existing unit, so the unit stays as it is.
        /// </summary>
        internal void SetDurationByEndTimeMinusStartTime()
        {
            TopicNode topicNode = applicationContext.Selection.SelectedTopicNodes.FirstOrDefault() as TopicNode;
            if (topicNode != null)
            {
                using (var group = UndoManager.BeginGroup(topicNode))
                {
                    foreach (TaskData taskData in DataManager)
                    {
                        if (taskData.StartTime == DateTime.MinValue || taskData.EndTime == DateTime.MinValue) continue;

                        TimeSpan timeSpan = taskData.EndTime - taskData.StartTime;
                        taskData.Duration = DurationEditor.GetValueFromTimeSpan(timeSpan, taskData.DurationUnit);
                    }
                }
                
                // The refresh runs after the undo group closes, and only when a TopicNode was
                // found, since otherwise nothing was changed.
                UpdateValue();
            }
        }
        /// <summary>
        /// Moves each task's start back from its end by its duration. Example: an end at 17:00 and
        /// a duration whose time span is 8 hours give a start at 09:00. Tasks without an end are
        /// skipped.
        /// </summary>
        internal void SetStartTimeByEndTimeMinusDuration()
        {
            TopicNode topicNode = applicationContext.Selection.SelectedTopicNodes.FirstOrDefault() as TopicNode;
            if (topicNode != null)
            {
                using (var group = UndoManager.BeginGroup(topicNode))
                {
                    foreach (TaskData taskData in DataManager)
                    {
                        if (taskData.EndTime == DateTime.MinValue) continue;

                        TimeSpan timeSpan = DurationEditor.GetTimeSpanOfDuration(taskData.Duration, taskData.DurationUnit);
                        taskData.StartTime = taskData.EndTime.Add(-timeSpan);
                    }
                }   
                
                UpdateValue();
            }
        }
        /// <summary>
        /// Counterpart of the method above: the end becomes start plus the duration's time span,
        /// and tasks without a start are skipped.
        /// </summary>
        internal void SetEndTimeByStartTimePlusDuration()
        {
            TopicNode topicNode = applicationContext.Selection.SelectedTopicNodes.FirstOrDefault() as TopicNode;
            if (topicNode != null)
            {
                using (var group = UndoManager.BeginGroup(topicNode))
                {
                    foreach (TaskData taskData in DataManager)
                    {
                        if (taskData.StartTime == DateTime.MinValue) continue;

                        TimeSpan timeSpan = DurationEditor.GetTimeSpanOfDuration(taskData.Duration, taskData.DurationUnit);
                        taskData.EndTime = taskData.StartTime.Add(timeSpan);
                    }
                }
                UpdateValue();
            }
        }

        /// <summary>
        /// Adds the given duration ("value|unit", as DurationEditor writes it) to each selected task,
        /// in the task's own unit.
        /// </summary>
        internal void IncreaseCurrentTaskDuration(string duration)
        {
            // The argument is parsed once; each task then adds that span converted into its own
            // unit, so tasks in different units all grow by the same length of time.
            TimeSpan timeSpan = DurationEditor.GetTimeSpanOfDuration(duration);
            ChangeDurations(taskData => taskData.Duration + DurationEditor.GetValueFromTimeSpan(timeSpan, taskData.DurationUnit));
        }

        /// <summary>
        /// Makes each selected task last the whole time from its start to its end.
        /// </summary>
        internal void IncreaseTotalOfCurrentTaskDuration()
        {
            // Delegates to the end-minus-start recompute, so it also gets that method's undo group
            // and refresh.
            SetDurationByEndTimeMinusStartTime();
        }

        internal void ResetCurrentTaskDuration()
        {
            // Only Duration is set to zero; DurationUnit is left untouched.
            ChangeDurations(taskData => 0);
        }

        /// <summary>
        /// Sets each selected task to the shortest duration that is not empty: one of its own unit.
        /// </summary>
        internal void ResetCurrentTaskDurationToMinimal()
        {
            // The constant 1 is written to Duration alone, through the same undo group and refresh
            // as the other duration commands.
            ChangeDurations(taskData => 1);
        }

        /// <summary>
        /// Shared path for the duration commands: the function receives each task and returns its
        /// new Duration. All writes go into one undo group anchored on the first selected
        /// TopicNode, followed by a full refresh. When the first selected node is not a TopicNode,
        /// nothing changes.
        /// </summary>
        private void ChangeDurations(Func<TaskData, double> newDuration)
        {
            TopicNode topicNode = applicationContext.Selection.SelectedTopicNodes.FirstOrDefault() as TopicNode;
            if (topicNode != null)
            {
                using (var group = UndoManager.BeginGroup(topicNode))
                {
                    foreach (TaskData taskData in DataManager)
                    {
                        taskData.Duration = newDuration(taskData);
                    }
                }
                UpdateValue();
            }
        }
    }
}
