/*
 * A single supplemental value that can be set, added to, merged with another value, round-tripped
 * through a durable string, and notified as milestones start or complete.
 */
using System;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    public interface ISupplementalValue
    {
        void Add(ISupplementalValue toAdd);
        void Dispose();
        object GetValue();
        void Initialize();
        void InitializeFromDurableString(string value);
        void OnMilestoneCompleted(string milestone);
        void OnMilestoneStarted(string milestone);
        void AddValue(object toAdd);
        void SetValue(object value);
        Type SupplementalValueType { get; }
        string ToDurableString();
    }
}
