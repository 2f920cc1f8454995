// Stand-in for the content platform's API: visitor groups kept in memory, with time-of-day
// criteria evaluated against the current time.
using EPiServer.Personalization.VisitorGroups.Criteria;
using EPiServer.Personalization.VisitorGroups.Internal;
using EPiServer.ServiceLocation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;

namespace EPiServer.Personalization.VisitorGroups
{
    public enum CriteriaOperator
    {
        And,
        Or
    }

    public class VisitorGroupCriterion
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public object Model { get; set; }
    }

    public class VisitorGroup
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
        public string Notes { get; set; }
        public IList<VisitorGroupCriterion> Criteria { get; set; } = new List<VisitorGroupCriterion>();
        public CriteriaOperator CriteriaOperator { get; set; }
    }

    public class VisitorGroupEventArgs : EventArgs
    {
        public VisitorGroupEventArgs(VisitorGroup visitorGroup)
        {
            VisitorGroup = visitorGroup;
        }

        public VisitorGroup VisitorGroup { get; }
    }

    public interface IVisitorGroupRepository
    {
        IEnumerable<VisitorGroup> List();
        void Save(VisitorGroup visitorGroup);
    }

    public class VisitorGroupRepository : IVisitorGroupRepository
    {
        private readonly List<VisitorGroup> _groups = new List<VisitorGroup>();

        public IEnumerable<VisitorGroup> List()
        {
            lock (_groups)
            {
                return _groups.ToList();
            }
        }

        /// <summary>
        /// Replaces the group with the same id, or adds it, then raises SavedVisitorGroup.
        /// </summary>
        public void Save(VisitorGroup visitorGroup)
        {
            lock (_groups)
            {
                _groups.RemoveAll(item => item.Id == visitorGroup.Id);
                _groups.Add(visitorGroup);
            }
            VisitorGroupEvents.Instance.OnSavedVisitorGroup(visitorGroup);
        }
    }

    public class VisitorGroupHelper
    {
        /// <summary>
        /// Evaluates the named group's time-of-day criteria against the current time and weekday:
        /// all of them for And, any for Or. Other criteria never match.
        /// </summary>
        public bool IsPrincipalInGroup(IPrincipal principal, string groupName)
        {
            var group = ServiceLocator.Current.GetInstance<IVisitorGroupRepository>().List().First(item => item.Name == groupName);
            var now = DateTime.Now;
            Func<VisitorGroupCriterion, bool> matches = item =>
            {
                var model = item.Model as TimeOfDayModel;
                return model != null && model.Matches(now);
            };
            return group.CriteriaOperator == CriteriaOperator.And ? group.Criteria.All(matches) : group.Criteria.Any(matches);
        }
    }
}

namespace EPiServer.Personalization.VisitorGroups.Criteria
{
    public class TimeOfDayModel
    {
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public bool Monday { get; set; }
        public bool Tuesday { get; set; }
        public bool Wednesday { get; set; }
        public bool Thursday { get; set; }
        public bool Friday { get; set; }
        public bool Saturday { get; set; }
        public bool Sunday { get; set; }

        /// <summary>
        /// True when the time lies between the start and end times of day and falls on a chosen
        /// weekday; with no weekday chosen, every day counts.
        /// </summary>
        public bool Matches(DateTime time)
        {
            var days = new[] { Sunday, Monday, Tuesday, Wednesday, Thursday, Friday, Saturday };
            return (!days.Any(item => item) || days[(int)time.DayOfWeek])
                && (!StartTime.HasValue || time.TimeOfDay >= StartTime.Value.TimeOfDay)
                && (!EndTime.HasValue || time.TimeOfDay <= EndTime.Value.TimeOfDay);
        }
    }
}

namespace EPiServer.Personalization.VisitorGroups.Internal
{
    public class VisitorGroupEvents
    {
        public static VisitorGroupEvents Instance { get; } = new VisitorGroupEvents();

        public event EventHandler<VisitorGroupEventArgs> SavedVisitorGroup;

        public void OnSavedVisitorGroup(VisitorGroup visitorGroup)
        {
            SavedVisitorGroup?.Invoke(this, new VisitorGroupEventArgs(visitorGroup));
        }
    }
}
