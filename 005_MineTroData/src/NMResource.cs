/*
 * Models a schedulable resource with a name, costs, a role, weekly availability and working hours,
 * which can be edited with undo, change notification and a dirty flag, and saved to or loaded from
 * XML. Most property setters follow one pattern: skip equal values, open an undo group on the
 * manager borrowed from UndoTarget, mark the object dirty, record an action that restores the old
 * value through the same setter, then store the value and raise events. A static list shared by
 * all instances keeps the identifiers handed out so far, so each new resource draws a random one
 * not yet in use. ReadXml assigns most fields through those setters, so loading a differing value
 * also marks the object dirty.
 */
using System;
using System.Collections.Generic;

using System.Xml;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Xml.Serialization;

using MineTro.Data.Utils;

using MineTro.Utils;

namespace MineTro.Data
{
    /// <summary>
    /// Serializes itself to XML by hand, borrows undo support from another IUndoSource, and for
    /// most edits raises both a per-property event and PropertyChanged with a null name.
    /// </summary>
    public class NMResource : IXmlSerializable, ICommonDataObject, IUndoSource, System.ComponentModel.INotifyPropertyChanged
    {
        #region Private members

        /// <summary>
        /// Set to true by each property setter; because the IsDirty setter records its own undo
        /// action, undoing an edit also restores the earlier flag.
        /// </summary>
        private bool _isDirty;

        private string _resourceIdentifier;
        private string _resourceName;
        private string _shortName;
        private bool _hourlyRate;
        private float _unitCost;
        private float _overtimeRate;
        private string _role;

        private float _daysPerWeekAvailable;
        /// <summary>
        /// Index 0 is Sunday through 6 for Saturday, matching bit i of the availableDays mask; the
        /// length is fixed at seven, so a day index outside 0..6 throws.
        /// </summary>
        private bool[] _dayAvailableSundayToSaturday = new bool[7];

        private int _workingHourStart;
        private int _workingMinuteStart;
        private int _workingHourFinish;
        private int _workingMinuteFinish;
        private int _workingDownTime;

        /// <summary>
        /// Shared by all instances and guarded by locking on the list itself; holds every
        /// identifier generated by a constructor or assigned through ResourceIdentifier, so new
        /// ones avoid them.
        /// </summary>
        private static List<string> _identifierList = new List<string>();

        #endregion

        #region Creation

        public NMResource()
        {
            // The lock makes the check-then-add below atomic across threads, so two concurrent
            // constructors cannot claim the same identifier.
            lock (_identifierList)
            {
                // This algorithm will need a major rework in the unlikely event of more than
                // Int32.MaxValue resources.
                Random random = new Random();
                string candidateValue;
                do
                {
                    // Random.Next returns a non-negative int, so identifiers are decimal strings
                    // such as "12345"; a value already in the list simply loops for another draw.
                    candidateValue = random.Next().ToString();
                }
                while (_identifierList.Contains(candidateValue));

                // Adding the value before leaving the lock is what reserves it for this instance.
                _identifierList.Add(candidateValue);
                _resourceIdentifier = candidateValue;
            }
        }

        public NMResource(string resourceName) : this()
        {
            // Goes through the setter rather than the field, so the initial name raises its change
            // events and sets IsDirty like any other edit.
            ResourceName = resourceName;
        }

        #endregion

        #region IsDirty

        public virtual bool IsDirty
        {
            get { return _isDirty; }
            set
            {
                // Equal values return early, so a no-op assignment produces no undo action and no
                // event.
                if (Object.Equals(_isDirty, value))
                    return;

                bool oldValue = _isDirty;
                // Not wrapped in a group of its own; when another setter calls this, the action is
                // recorded while that setter's group is open, so the flag is restored together
                // with the value.
                UndoManager.Add(this, new SimpleAction(delegate { IsDirty = oldValue; }));

                _isDirty = value;
                // Only IsDirtyChanged is raised for the flag; PropertyChanged is not.
                OnIsDirtyChanged(new GenericEventArgs<bool>(value));
            }
        }

        protected virtual void OnIsDirtyChanged(GenericEventArgs<bool> e)
        {
            if (IsDirtyChanged != null)
                IsDirtyChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<bool>> IsDirtyChanged;

        #endregion

        #region ResourceID

        /// <summary>
        /// Unique identifier for this resource entity
        /// </summary>
        public virtual string ResourceIdentifier
        {
            get { return _resourceIdentifier; }
            // Internal, so only code in this assembly, such as ReadXml, can replace the generated
            // identifier.
            internal set
            {
                if (Object.Equals(_resourceIdentifier, value))
                    return;

                lock (_identifierList)
                {
                    // Registers identifiers supplied from outside, such as one loaded from XML, so
                    // later constructors will not generate them; a value already present is not
                    // added twice.
                    if (!_identifierList.Contains(value))
                        _identifierList.Add(value);
                }

                // The group makes the dirty-flag change and the identifier change one undoable
                // step, labelled with the property name.
                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "ResourceIdentifier")))
                {
                    IsDirty = true;

                    string oldValue = _resourceIdentifier;
                    // The closure captures the old value, and undo goes back through this same
                    // setter, so undoing also passes the equality check and raises the events.
                    UndoManager.Add(this,
                        new SimpleAction(delegate { ResourceIdentifier = oldValue; }));

                    _resourceIdentifier = value;
                    // Raises ResourceIdentifierChanged only; no PropertyChanged follows for the
                    // identifier.
                    OnResourceIdentifierChanged(new GenericEventArgs<string>(value));
                }
            }
        }

        protected virtual void OnResourceIdentifierChanged(GenericEventArgs<string> e)
        {
            if (ResourceIdentifierChanged != null)
                ResourceIdentifierChanged(this, e);
        }

        public event EventHandler<GenericEventArgs<string>> ResourceIdentifierChanged;

        #endregion

        #region ResourceName

        /// <summary>
        /// The name of the resource
        /// </summary>
        public virtual string ResourceName
        {
            get { return _resourceName; }
            set
            {
                if (Object.Equals(_resourceName, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "ResourceName")))
                {
                    IsDirty = true;

                    string oldValue = _resourceName;
                    UndoManager.Add(this,
                        new SimpleAction(delegate { ResourceName = oldValue; }));

                    _resourceName = value;
                    OnResourceNameChanged(new GenericEventArgs<string>(value));
                    // A null property name tells PropertyChanged listeners that every property may
                    // have changed, so bound views refresh all values.
                    OnPropertyChanged(null);
                }
            }
        }

        protected virtual void OnResourceNameChanged(GenericEventArgs<string> e)
        {
            // Handlers receive EventArgs.Empty rather than e, so they must read the property to
            // learn the new value.
            if (ResourceNameChanged != null)
                ResourceNameChanged(this, EventArgs.Empty);
        }

        public event EventHandler ResourceNameChanged;

        #endregion

        #region ShortName

        /// <summary>
        /// The short name of the resource
        /// </summary>
        public virtual string ShortName
        {
            get { return _shortName; }
            set
            {
                if (Object.Equals(_shortName, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "ShortName")))
                {
                    IsDirty = true;

                    string oldValue = _shortName;
                    UndoManager.Add(this,
                        new SimpleAction(delegate { ShortName = oldValue; }));

                    _shortName = value;
                    OnShortNameChanged(new GenericEventArgs<string>(value));
                    OnPropertyChanged(null);
                }
            }
        }

        protected virtual void OnShortNameChanged(GenericEventArgs<string> e)
        {
            if (ShortNameChanged != null)
                ShortNameChanged(this, EventArgs.Empty);
        }

        public event EventHandler ShortNameChanged;

        #endregion

        #region HourlyRate

        /// <summary>
        /// True, if the resource is charged at an hourly rate.
        /// </summary>
        public virtual bool HourlyRate
        {
            get { return _hourlyRate; }
            set
            {
                if (Object.Equals(_hourlyRate, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "HourlyRate")))
                {
                    IsDirty = true;

                    bool oldValue = _hourlyRate;
                    UndoManager.Add(this,
                        new SimpleAction(delegate { HourlyRate = oldValue; }));

                    _hourlyRate = value;
                    OnHourlyRateChanged(new GenericEventArgs<bool>(value));
                    OnPropertyChanged(null);
                }
            }
        }

        protected virtual void OnHourlyRateChanged(GenericEventArgs<bool> e)
        {
            if (HourlyRateChanged != null)
                HourlyRateChanged(this, EventArgs.Empty);
        }

        public event EventHandler HourlyRateChanged;

        #endregion

        #region UnitCost

        /// <summary>
        /// Unit cost of the resource
        /// </summary>     
        public virtual float UnitCost
        {
            get { return _unitCost; }
            set
            {
                // Object.Equals boxes both floats and compares them with Single.Equals, which
                // treats NaN as equal to NaN, so reassigning NaN is also a no-op.
                if (Object.Equals(_unitCost, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "UnitCost")))
                {
                    IsDirty = true;

                    float oldValue = _unitCost;
                    UndoManager.Add(this,
                        new SimpleAction(delegate { UnitCost = oldValue; }));

                    _unitCost = value;
                    OnUnitCostChanged(new GenericEventArgs<float>(value));
                    OnPropertyChanged(null);
                }
            }
        }

        protected virtual void OnUnitCostChanged(GenericEventArgs<float> e)
        {
            if (UnitCostChanged != null)
                UnitCostChanged(this, EventArgs.Empty);
        }

        public event EventHandler UnitCostChanged;

        #endregion

        #region Overtime rate

        /// <summary>
        /// Overtime rate of the resource
        /// </summary>
        public virtual float OvertimeRate
        {
            get { return _overtimeRate; }
            set
            {
                if (Object.Equals(_overtimeRate, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "OvertimeRate")))
                {
                    IsDirty = true;

                    float oldValue = _overtimeRate;
                    UndoManager.Add(this,
                        new SimpleAction(delegate { OvertimeRate = oldValue; }));

                    _overtimeRate = value;
                    OnOvertimeRateChanged(new GenericEventArgs<float>(value));
                    OnPropertyChanged(null);
                }
            }
        }

        protected virtual void OnOvertimeRateChanged(GenericEventArgs<float> e)
        {
            if (OvertimeRateChanged != null)
                OvertimeRateChanged(this, EventArgs.Empty);
        }

        public event EventHandler OvertimeRateChanged;

        #endregion

        #region Role

        /// <summary>
        /// Gets or sets the role.
        /// </summary>
        /// <value>The role.</value>
        public virtual string Role
        {
            get { return _role; }
            set
            {
                if (Object.Equals(_role, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "Role")))
                {
                    IsDirty = true;

                    string oldValue = _role;
                    UndoManager.Add(this,
                        new SimpleAction(delegate { Role = oldValue; }));

                    _role = value;
                    OnRoleChanged(new GenericEventArgs<string>(value));
                    OnPropertyChanged(null);
                }
            }
        }

        protected virtual void OnRoleChanged(GenericEventArgs<string> e)
        {
            if (RoleChanged != null)
                RoleChanged(this, EventArgs.Empty);
        }

        public event EventHandler RoleChanged;

        #endregion

        #region Days available

        /// <summary>
        /// Besides being stored, any nonzero value here makes CreateDaysAvailableBitMask return 0
        /// when the resource is saved.
        /// </summary>
        public virtual float DaysPerWeekAvailable
        {
            get { return _daysPerWeekAvailable; }
            set
            {
                if (Object.Equals(_daysPerWeekAvailable, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "DaysPerWeekAvailable")))
                {
                    IsDirty = true;

                    float oldValue = _daysPerWeekAvailable;
                    UndoManager.Add(this,
                        new SimpleAction(delegate { DaysPerWeekAvailable = oldValue; }));

                    _daysPerWeekAvailable = value;
                    // Raises its own event only; no PropertyChanged is raised for this property.
                    OnDaysPerWeekAvailableChanged(new GenericEventArgs<float>(value));
                }
            }
        }

        protected virtual void OnDaysPerWeekAvailableChanged(GenericEventArgs<float> e)
        {
            if (DaysPerWeekAvailableChanged != null)
                DaysPerWeekAvailableChanged(this, EventArgs.Empty);
        }

        public event EventHandler DaysPerWeekAvailableChanged;

        #endregion

        #region DaysAvailable individual getters/setters

        /// <summary>
        /// Loads the weekday flags straight into the array with no undo record, dirty flag or
        /// events; bit i sets day i, so 62 (bits 1 to 5) marks Monday to Friday, and bits above 6
        /// are ignored.
        /// </summary>
        private void InitializeDaysAvailable(int daysAvailableBitMask)
        {
            for (int i = 0; i < 7; ++i)
                _dayAvailableSundayToSaturday[i] =
                    (daysAvailableBitMask & (1 << i)) == 0 ? false : true;
        }

        /// <summary>
        /// Builds the mask saved as availableDays only when DaysPerWeekAvailable is exactly 0 and
        /// returns 0 for any other value; with 0 days per week and Sunday and Saturday set, the
        /// result is 1 + 64 = 65.
        /// </summary>
        private int CreateDaysAvailableBitMask()
        {
            if (DaysPerWeekAvailable != 0)
                return 0;

            int bitMask = 0;
            for (int i = 0; i < 7; ++i)
                if (_dayAvailableSundayToSaturday[i])
                    bitMask |= (1 << i);
            return bitMask;
        }

        /// <summary>
        /// Nothing checks the range beyond the array itself, so day must be 0 (Sunday) to 6
        /// (Saturday).
        /// </summary>
        private bool GetDayAvailability(int day)
        {
            return _dayAvailableSundayToSaturday[day];
        }

        private void SetDayAvailability(int day, bool value)
        {
            // An unchanged day is skipped, so no undo group is opened for it.
            if (GetDayAvailability(day) != value)
            {
                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "DayAvailability")))
                {
                    IsDirty = true;

                    bool oldValue = _dayAvailableSundayToSaturday[day];
                    // The closure captures both day and oldValue, so undo resets exactly this one
                    // day through the same method.
                    UndoManager.Add(this,
                        new SimpleAction(delegate { SetDayAvailability(day, oldValue); }));

                    _dayAvailableSundayToSaturday[day] = value;
                    // There is no per-day event, so listeners learn of the change only through
                    // PropertyChanged with a null name.
                    OnPropertyChanged(null);
                }
            }
        }

        /// <summary>
        /// The days the resource is available on, one bit a day from Sunday (bit 0) to Saturday (bit 6).
        /// </summary>
        public int AvailableDays
        {
            get
            {
                // Unlike CreateDaysAvailableBitMask, this getter always reflects the seven flags,
                // whatever DaysPerWeekAvailable holds.
                int bitMask = 0;
                for (int i = 0; i < 7; ++i)
                    if (GetDayAvailability(i))
                        bitMask |= (1 << i);
                return bitMask;
            }
            set
            {
                // Each day is set separately, so each changed day becomes its own undo group; a
                // value of 65 sets Sunday and Saturday, clears the other five, and ignores bits
                // above 6.
                for (int i = 0; i < 7; ++i)
                    SetDayAvailability(i, (value & (1 << i)) != 0);
            }
        }

        /// <summary>
        /// Each named day property maps to a fixed index in the same array, from Sunday at 0 to
        /// Saturday at 6.
        /// </summary>
        public bool AvailableOnSunday
        {
            get { return GetDayAvailability(0); }
            set { SetDayAvailability(0, value); }
        }

        public bool AvailableOnMonday
        {
            get { return GetDayAvailability(1); }
            set { SetDayAvailability(1, value); }
        }

        public bool AvailableOnTuesday
        {
            get { return GetDayAvailability(2); }
            set { SetDayAvailability(2, value); }
        }

        public bool AvailableOnWednesday
        {
            get { return GetDayAvailability(3); }
            set { SetDayAvailability(3, value); }
        }

        public bool AvailableOnThursday
        {
            get { return GetDayAvailability(4); }
            set { SetDayAvailability(4, value); }
        }

        public bool AvailableOnFriday
        {
            get { return GetDayAvailability(5); }
            set { SetDayAvailability(5, value); }
        }

        public bool AvailableOnSaturday
        {
            get { return GetDayAvailability(6); }
            set { SetDayAvailability(6, value); }
        }

        #endregion

        #region Working hours

        /// <summary>
        /// Start and finish hour and minute are stored as separate ints, and these setters accept
        /// any int without range checks.
        /// </summary>
        public virtual int WorkingHourStart
        {
            get { return _workingHourStart; }
            set
            {
                if (Object.Equals(_workingHourStart, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "WorkingHourStart")))
                {
                    IsDirty = true;

                    int oldValue = _workingHourStart;
                    UndoManager.Add(this,
                        new SimpleAction(delegate { WorkingHourStart = oldValue; }));

                    _workingHourStart = value;
                    OnWorkingHourStartChanged(new GenericEventArgs<int>(value));
                    OnPropertyChanged(null);
                }
            }
        }

        protected virtual void OnWorkingHourStartChanged(GenericEventArgs<int> e)
        {
            if (WorkingHourStartChanged != null)
                WorkingHourStartChanged(this, EventArgs.Empty);
        }

        public event EventHandler WorkingHourStartChanged;

        public virtual int WorkingMinuteStart
        {
            get { return _workingMinuteStart; }
            set
            {
                if (Object.Equals(_workingMinuteStart, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "WorkingMinuteStart")))
                {
                    IsDirty = true;

                    int oldValue = _workingMinuteStart;
                    UndoManager.Add(this,
                        new SimpleAction(delegate { WorkingMinuteStart = oldValue; }));

                    _workingMinuteStart = value;
                    OnWorkingMinuteStartChanged(new GenericEventArgs<int>(value));
                    OnPropertyChanged(null);
                }
            }
        }

        protected virtual void OnWorkingMinuteStartChanged(GenericEventArgs<int> e)
        {
            if (WorkingMinuteStartChanged != null)
                WorkingMinuteStartChanged(this, EventArgs.Empty);
        }

        public event EventHandler WorkingMinuteStartChanged;

        public virtual int WorkingHourFinish
        {
            get { return _workingHourFinish; }
            set
            {
                if (Object.Equals(_workingHourFinish, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "WorkingHourFinish")))
                {
                    IsDirty = true;

                    int oldValue = _workingHourFinish;
                    UndoManager.Add(this,
                        new SimpleAction(delegate { WorkingHourFinish = oldValue; }));

                    _workingHourFinish = value;
                    OnWorkingHourFinishChanged(new GenericEventArgs<int>(value));
                    OnPropertyChanged(null);
                }
            }
        }

        protected virtual void OnWorkingHourFinishChanged(GenericEventArgs<int> e)
        {
            if (WorkingHourFinishChanged != null)
                WorkingHourFinishChanged(this, EventArgs.Empty);
        }

        public event EventHandler WorkingHourFinishChanged;

        public virtual int WorkingMinuteFinish
        {
            get { return _workingMinuteFinish; }
            set
            {
                if (Object.Equals(_workingMinuteFinish, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "WorkingMinuteFinish")))
                {
                    IsDirty = true;

                    int oldValue = _workingMinuteFinish;
                    UndoManager.Add(this,
                        new SimpleAction(delegate { WorkingMinuteFinish = oldValue; }));

                    _workingMinuteFinish = value;
                    OnWorkingMinuteFinishChanged(new GenericEventArgs<int>(value));
                    OnPropertyChanged(null);
                }
            }
        }

        protected virtual void OnWorkingMinuteFinishChanged(GenericEventArgs<int> e)
        {
            if (WorkingMinuteFinishChanged != null)
                WorkingMinuteFinishChanged(this, EventArgs.Empty);
        }

        public event EventHandler WorkingMinuteFinishChanged;

        public virtual int WorkingDownTime
        {
            get { return _workingDownTime; }
            set
            {
                if (Object.Equals(_workingDownTime, value))
                    return;

                using (UndoManager.BeginGroup(this, String.Format(MsgStr.ChangeX, "WorkingDownTime")))
                {
                    IsDirty = true;

                    int oldValue = _workingDownTime;
                    UndoManager.Add(this,
                        new SimpleAction(delegate { WorkingDownTime = oldValue; }));

                    _workingDownTime = value;
                    OnWorkingDownTimeChanged(new GenericEventArgs<int>(value));
                    OnPropertyChanged(null);
                }
            }
        }

        protected virtual void OnWorkingDownTimeChanged(GenericEventArgs<int> e)
        {
            if (WorkingDownTimeChanged != null)
                WorkingDownTimeChanged(this, EventArgs.Empty);
        }

        public event EventHandler WorkingDownTimeChanged;

        #endregion

        #region IXmlSerializable Members

        /// <summary>
        /// Returning null is the usual IXmlSerializable answer; the XML layout is defined entirely
        /// by ReadXml and WriteXml.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            // Loads the reader's current content into an in-memory tree, so each field can be
            // found by an XPath query whatever order the elements appear in.
            XPathDocument doc = new XPathDocument(reader);
            XPathNavigator nav = doc.CreateNavigator();

            XPathNavigator node = null;

            // Paths are relative to the document root and expect the NMResource wrapper that
            // WriteXml produces; a missing element leaves that property unchanged.
            node = nav.SelectSingleNode("NMResource/resourceIdentifier");
            // Uses the internal setter, so the loaded identifier is also added to the shared list
            // and cannot be generated again.
            if (node != null) ResourceIdentifier = node.Value;

            node = nav.SelectSingleNode("NMResource/resourceName");
            if (node != null) ResourceName = node.Value;

            node = nav.SelectSingleNode("NMResource/shortName");
            if (node != null) ShortName = node.Value;

            node = nav.SelectSingleNode("NMResource/hourlyRate");
            if (node != null) HourlyRate = NMXmlHelper.ReadBoolean(node.ReadSubtree());

            node = nav.SelectSingleNode("NMResource/unitCost");
            // ValueAsDouble throws if the text does not convert to a number; the result is
            // narrowed to float to match the property type.
            if (node != null) UnitCost = (float)node.ValueAsDouble;

            node = nav.SelectSingleNode("NMResource/overtimeRate");
            if (node != null) OvertimeRate = (float)node.ValueAsDouble;

            node = nav.SelectSingleNode("NMResource/role");
            if (node != null) Role = node.Value;

            node = nav.SelectSingleNode("NMResource/daysPerWeekAvailable");
            if (node != null) DaysPerWeekAvailable = (float)node.ValueAsDouble;

            node = nav.SelectSingleNode("NMResource/availableDays");
            // Day flags are restored through InitializeDaysAvailable, while the other fields go
            // through their setters and can set IsDirty when a value differs.
            if (node != null) InitializeDaysAvailable(node.ValueAsInt);

            node = nav.SelectSingleNode("NMResource/workingHourStart");
            if (node != null) WorkingHourStart = node.ValueAsInt;

            node = nav.SelectSingleNode("NMResource/workingMinuteStart");
            if (node != null) WorkingMinuteStart = node.ValueAsInt;

            node = nav.SelectSingleNode("NMResource/workingHourFinish");
            if (node != null) WorkingHourFinish = node.ValueAsInt;

            node = nav.SelectSingleNode("NMResource/workingMinuteFinish");
            if (node != null) WorkingMinuteFinish = node.ValueAsInt;

            node = nav.SelectSingleNode("NMResource/workingDownTime");
            if (node != null) WorkingDownTime = node.ValueAsInt;
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            // Writes its own NMResource wrapper element, which the paths in ReadXml expect.
            writer.WriteStartElement("NMResource");

            NMXmlHelper.WriteString(writer, "resourceIdentifier", ResourceIdentifier);
            NMXmlHelper.WriteString(writer, "resourceName", ResourceName);
            NMXmlHelper.WriteString(writer, "shortName", ShortName);
            NMXmlHelper.WriteBoolean(writer, "hourlyRate", HourlyRate);
            NMXmlHelper.WriteFloat(writer, "unitCost", UnitCost);
            NMXmlHelper.WriteFloat(writer, "overtimeRate", OvertimeRate);
            NMXmlHelper.WriteString(writer, "role", Role);
            NMXmlHelper.WriteFloat(writer, "daysPerWeekAvailable", DaysPerWeekAvailable);

            // Written as the decimal text of CreateDaysAvailableBitMask, which is 0 whenever
            // DaysPerWeekAvailable is nonzero; ReadXml passes this number back to
            // InitializeDaysAvailable.
            NMXmlHelper.WriteString(writer, "availableDays",
                CreateDaysAvailableBitMask().ToString());

            // The integers are written as strings through ToString and read back with ValueAsInt.
            NMXmlHelper.WriteString(writer, "workingHourStart", WorkingHourStart.ToString());
            NMXmlHelper.WriteString(writer, "workingMinuteStart", WorkingMinuteStart.ToString());
            NMXmlHelper.WriteString(writer, "workingHourFinish", WorkingHourFinish.ToString());
            NMXmlHelper.WriteString(writer, "workingMinuteFinish", WorkingMinuteFinish.ToString());
            NMXmlHelper.WriteString(writer, "workingDownTime", WorkingDownTime.ToString());

            writer.WriteEndElement();
        }

        #endregion

        #region IUndoSource Members

        /// <summary>
        /// The object whose UndoManager this resource uses; the resource holds no manager of its
        /// own.
        /// </summary>
        private IUndoSource _undoTarget;

        public IUndoSource UndoTarget
        {
            get { return _undoTarget; }
            set { _undoTarget = value; }
        }

        public UndoManager UndoManager
        {
            // Null while no UndoTarget is set.
            get { return (_undoTarget != null) ? _undoTarget.UndoManager : null; }
        }

        #endregion

        #region ICommonDataObject Members

        public string FriendlyName
        {
            // A constant display name, the same for every resource.
            get { return "Resource"; }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Each caller in this class passes null, signalling that every property may have changed.
        /// </summary>
        protected virtual void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null) PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        #endregion
    }
}
