/*
 * Exposes one NMResource as editable properties for the GUI and writes each change straight back
 * to that resource. The constructor copies the resource's values into private fields through
 * LoadDataFromResource. Each setter returns early when the value is unchanged; otherwise it stores
 * the value and updates the resource, so a change shows at once to every holder of that resource.
 * Some resource fields depend on several properties: the overtime rate follows CostType and
 * OvertimeCost, and the day fields follow AvailableAnyDays, DaysAvailablePerWeek and the seven day
 * flags. GetNumberOfUses counts the branches of a document's maps that allocate the resource.
 */
using System;
using MineTro.Utils;
using MineTro.Data;

namespace MineTro.GUI
{
    public class NMResourceWrapper
    {
        /// <summary>
        /// Holds a reference to the resource, not a copy. If the resource is null, the fields keep
        /// their defaults and any setter that writes back throws.
        /// </summary>
        private NMResource _resource;

        private string _name;
        public virtual string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Of all the properties, only Name raises a change event, and only when the value
                // really changes.
                if (Equals(_name, value))
                    return;

                _name = value;

                _resource.ResourceName = Name;

                OnNameChanged();
            }
        }

        protected virtual void OnNameChanged()
        {
            if (NameChanged != null)
                NameChanged(this, EventArgs.Empty);
        }
        public event EventHandler NameChanged;

        private string _shortName;
        public string ShortName
        {
            get
            {
                return _shortName;
            }
            set
            {
                if (_shortName != value)
                {
                    _shortName = value;

                    _resource.ShortName = ShortName;
                }
            }
        }


        private string _role;
        public string Role
        {
            get
            {
                return _role;
            }
            set
            {
                if (_role != value)
                {
                    _role = value;

                    _resource.Role = Role;
                }
            }
        }

        private decimal _cost;
        public decimal Cost
        {
            get
            {
                return _cost;
            }
            set
            {
                if (_cost != value)
                {
                    _cost = value;
                    // The decimal becomes a float in the resource, so values with many digits are
                    // rounded on the way in and may read back differently after a reload.
                    _resource.UnitCost = (float)Cost;
                }
            }
        }

        private decimal _overtimeCost;
        public decimal OvertimeCost
        {
            get
            {
                return _overtimeCost;
            }
            set
            {
                if (_overtimeCost != value)
                {
                    _overtimeCost = value;

                    // OvertimeCost and CostType both rewrite the overtime fields through
                    // SaveOvertimeCostToResource, because the stored rate depends on both.
                    SaveOvertimeCostToResource();
                }
            }
        }

        private ResourceCostTypes _costType;
        public ResourceCostTypes CostType
        {
            get
            {
                return _costType;
            }
            set
            {
                if (_costType != value)
                {
                    _costType = value;

                    SaveOvertimeCostToResource();
                }
            }
        }

        private bool _availableAnyDays;
        public bool AvailableAnyDays
        {
            get
            {
                return _availableAnyDays;
            }
            set
            {
                if (_availableAnyDays != value)
                {
                    _availableAnyDays = value;

                    SaveDaysAvailableToResource();
                }
            }
        }

        private decimal _daysAvailablePerWeek;
        public decimal DaysAvailablePerWeek
        {
            get
            {
                return _daysAvailablePerWeek;
            }
            set
            {
                if (_daysAvailablePerWeek != value)
                {
                    _daysAvailablePerWeek = value;

                    SaveDaysAvailableToResource();
                }
            }
        }

        /// <summary>
        /// Index 0 is Sunday and index 6 is Saturday, matching bit positions 0 to 6 of the
        /// resource's AvailableDays mask.
        /// </summary>
        private bool[] _dayAvailableSundaySaturday = new bool[DateTimeExtensions.DaysInAWeek];

        private bool GetDayAvailability(int day)
        {
            // There is no range check; the public properties pass only the indexes 0 to 6.
            return _dayAvailableSundaySaturday[day];
        }

        private void SetDayAvailability(int day, bool value)
        {
            if (GetDayAvailability(day) != value)
            {
                _dayAvailableSundaySaturday[day] = value;

                SaveDaysAvailableToResource();
            }
        }

        public bool AvailableOnSunday
        {
            get
            {
                return GetDayAvailability(0);
            }
            set
            {
                SetDayAvailability(0, value);
            }
        }

        public bool AvailableOnMonday
        {
            get
            {
                return GetDayAvailability(1);
            }
            set
            {
                SetDayAvailability(1, value);
            }
        }

        public bool AvailableOnTuesday
        {
            get
            {
                return GetDayAvailability(2);
            }
            set
            {
                SetDayAvailability(2, value);
            }
        }

        public bool AvailableOnWednesday
        {
            get
            {
                return GetDayAvailability(3);
            }
            set
            {
                SetDayAvailability(3, value);
            }
        }

        public bool AvailableOnThursday
        {
            get
            {
                return GetDayAvailability(4);
            }
            set
            {
                SetDayAvailability(4, value);
            }
        }

        public bool AvailableOnFriday
        {
            get
            {
                return GetDayAvailability(5);
            }
            set
            {
                SetDayAvailability(5, value);
            }
        }

        public bool AvailableOnSaturday
        {
            get
            {
                return GetDayAvailability(6);
            }
            set
            {
                SetDayAvailability(6, value);
            }
        }

        private DateTime _timeStart;
        public DateTime TimeStart
        {
            get
            {
                return _timeStart;
            }
            set
            {
                if (_timeStart != value)
                {
                    _timeStart = value;

                    _resource.WorkingHourStart = TimeStart.Hour;
                    _resource.WorkingMinuteStart = TimeStart.Minute;
                }
            }
        }

        private DateTime _timeEnd;
        public DateTime TimeEnd
        {
            get
            {
                return _timeEnd;
            }
            set
            {
                if (_timeEnd != value)
                {
                    _timeEnd = value;

                    _resource.WorkingHourFinish = TimeEnd.Hour;
                    _resource.WorkingMinuteFinish = TimeEnd.Minute;
                }
            }
        }

        private int _workDownTime;
        public int WorkDownTime
        {
            get
            {
                return _workDownTime;
            }
            set
            {
                if (_workDownTime != value)
                {
                    _workDownTime = value;

                    _resource.WorkingDownTime = WorkDownTime;
                }
            }
        }

        /// <summary>
        /// With AvailableAnyDays set, the resource gets the per-week count and a zero mask.
        /// Otherwise the count is 0 and each checked day sets its bit: Monday (bit 1) and Friday
        /// (bit 5) give 2 + 32 = 34. If no day is checked the mask is 0, which LoadDataFromResource
        /// reads back as AvailableAnyDays.
        /// </summary>
        private void SaveDaysAvailableToResource()
        {
            if (AvailableAnyDays)
            {
                _resource.DaysPerWeekAvailable = (float)DaysAvailablePerWeek;
                _resource.AvailableDays = 0;
            }
            else
            {
                _resource.DaysPerWeekAvailable = 0;

                int days = 0;
                for (int day = 0; day < DateTimeExtensions.DaysInAWeek; day++)
                {
                    if (_dayAvailableSundaySaturday[day])
                    {
                        days = days | (1 << day);
                    }
                }

                _resource.AvailableDays = days;
            }
        }

        private void SaveOvertimeCostToResource()
        {
            // Any cost type other than CostPerUse, including unknown values, is saved as hourly
            // with the current OvertimeCost.
            switch(CostType)
            {
                case ResourceCostTypes.CostPerHour:
                default:
                    _resource.HourlyRate = true;
                    _resource.OvertimeRate = (float)OvertimeCost;
                    break;
                case ResourceCostTypes.CostPerUse:
                    _resource.HourlyRate = false;
                    // For per-use costs the resource stores a rate of 0, but _overtimeCost keeps
                    // its value, so switching back to CostPerHour writes that value again.
                    _resource.OvertimeRate = (float)0;
                    break;
            }
        }

        private void LoadDataFromResource()
        {
            if (_resource != null)
            {
                _name = _resource.ResourceName;
                _shortName = _resource.ShortName;
                _role = _resource.Role;
                _cost = (decimal) _resource.UnitCost;
                // The resource keeps only an hourly flag, so a false flag is read as CostPerUse.
                _costType = (_resource.HourlyRate) ? ResourceCostTypes.CostPerHour : ResourceCostTypes.CostPerUse;
                _overtimeCost = (decimal) _resource.OvertimeRate;

                int availableDays = _resource.AvailableDays;
                // A zero mask means no particular days, which is read as available on any days.
                _availableAnyDays = availableDays == 0;
                _daysAvailablePerWeek = (decimal)_resource.DaysPerWeekAvailable;
                for (int day = 0; day < DateTimeExtensions.DaysInAWeek; day++)
                {
                    _dayAvailableSundaySaturday[day] = ((availableDays & (1 << day)) != 0);
                }

                // Only the hour and minute come from the resource, so they are put on today's
                // date; only Hour and Minute are written back. The remainder operations keep the
                // values inside the DateTime constructor's range, so an hour of 25 becomes 1 and
                // values already in range pass unchanged.
                DateTime now = DateTime.Now;

                _timeStart = new DateTime(now.Year, now.Month, now.Day, _resource.WorkingHourStart % 24, _resource.WorkingMinuteStart % 60, 0);
                _timeEnd = new DateTime(now.Year, now.Month, now.Day, _resource.WorkingHourFinish % 24, _resource.WorkingMinuteFinish % 60, 0);

                _workDownTime = _resource.WorkingDownTime;
            }
        }

        /// <summary>
        /// Adds up the branches that allocate this resource across every map in the document; each
        /// branch counts at most once. A null document gives 0.
        /// </summary>
        public int GetNumberOfUses(NMMapsDoc document)
        {
            int count = 0;

            if (document != null)
            {
                foreach (NMMap map in document.Maps)
                {
                    count += GetNumberOfUses(map);
                }
            }

            return count;
        }

        private int GetNumberOfUses(NMMap map)
        {
            int count = 0;

            if (map != null)
            {
                foreach (NMMapBranch branch in map.AllBranches())
                {
                    if (branch.IsResourceAllocated(_resource))
                    {
                        count++;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Reads the resource's values once here; later changes made straight to the resource are
        /// not picked up by the wrapper's fields.
        /// </summary>
        public NMResourceWrapper(NMResource resource)
        {
            _resource = resource;

            LoadDataFromResource();
        }

        /// <summary>
        /// Joins Name and ShortName with one space; for example "Drill" and "D1" give "Drill D1".
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0} {1}", Name, ShortName);
        }

        /// <summary>
        /// Returns the wrapped instance itself, so code that gets the NMResource sees every change
        /// the setters made. A null wrapper throws.
        /// </summary>
        public static implicit operator NMResource(NMResourceWrapper data)
        {
            return data._resource;
        }

        /// <summary>
        /// Builds a new wrapper on each conversion, so two conversions of one resource give
        /// separate objects with separate NameChanged subscribers.
        /// </summary>
        public static explicit operator NMResourceWrapper(NMResource data)
        {
            return new NMResourceWrapper(data);
        }
    }
}
