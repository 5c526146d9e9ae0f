using System;
using System.Collections;
using System.Collections.Generic;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    /// <summary>
    /// Keyed store of supplemental values for a workflow; AtomicAddValue and AtomicSetValue change
    /// a value in a single atomic step.
    /// </summary>
    public interface ISupplementalsBase
    {
        void Close();
        /// <summary>
        /// Establishes an IDisposable pattern for the dictionary components
        /// </summary>
        void Dispose();
        /// <summary>
        /// Reports whether a key is acceptable before it is used.
        /// </summary>
        bool KeyIsValid(string key);
        /// <summary>
        /// Retrieves a list of the storage keys used - this could be accessed by a consumer to break out of foreach(x in ISupplementalsBase)
        /// loops early -- it also offers the ability to permit an IStorable object to iterate over all of the items in the dictionary
        /// to determine which component supplementals should be serialized rather than creating an arbitrary cap to the total number
        /// of keys.
        /// </summary>
        /// <returns></returns>
        IEnumerable Keys();
        /// <summary>
        /// Milestone events are passed on to the stored values.
        /// </summary>
        void OnMilestoneCompleted(string milestone);
        void OnMilestoneStarted(string milestone);
        object this[string key] { get; }
        void AtomicAddValue(string key, object toAdd);
        void AtomicSetValue(string key, object value);

        /// <summary>
        /// Flattens the store into a plain dictionary.
        /// </summary>
        IDictionary<string, object> ToIDictionary();

        string ToString();
    }
}
