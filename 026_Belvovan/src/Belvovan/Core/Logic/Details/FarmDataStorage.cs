using System;
using System.Security.Cryptography;
using Brabefen.Licensing;
using Brabefen.Licensing.Logging;
using Brabefen.Licensing.Storage;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using galsaRio.Logic;
using Belvovan.SPAccessCore;
using System.Web;

namespace Belvovan.Core.Logic.Details
{
    /// <summary>
    ///   This is licensing data storage class,This class is use to
    ///   read,write the license key from control point configuration site(system) property bag.
    /// </summary>
    public class FarmDataStorage : IDataStorage, IDisposable
    {
        /// <summary>
        /// Fallback store, used only when no configuration site was resolved and _web is null.
        /// </summary>
        private readonly SPFarm _farm;

        // farm property we will store license data in
        private readonly string _keyName;
        /// <summary>
        /// When non-null, every read and write goes to this web's property bag instead of the
        /// farm's. This instance disposes it.
        /// </summary>
        private readonly SPWeb _web;
        private StringDataStorage _sds;
        private bool _Changed;

        /// <summary>
        ///   This method returns ControlPoint configuration site related to SharePoint MVC and pre-MVC version.
        /// </summary>
        /// <returns>Returns ControlPoint configuration site as SPWeb.</returns>
        private SPWeb GetCPConfigurationWeb()
        {
            // Returns null outside an HTTP request when the CPWebsiteURL setting is empty, which
            // makes the instance fall back to farm properties.
            SPWeb cpConfigSite = null;
            if (HttpContext.Current != null)
            {
                if (CoreCommon.isMVC)
                {
                    cpConfigSite = SPAccessC.GetCPConfigurationRootSiteNew();
                }
                else
                {
                    cpConfigSite = SPAccessC.GetCPConfigurationRootSite();
                }
            }
            else
            {

                string cpConfgurationSite = CoreCommon.getAppSettings("CPWebsiteURL");
                // When the setting is empty, no web is opened and the farm property bag is used
                // instead.
                if (cpConfgurationSite != "")
                {
                    // The SPSite is disposed at the end of this block, while the web opened from
                    // it is returned and later disposed by Dispose.
                    using (SPSite spSite = new SPSite(cpConfgurationSite))
                    {
                        cpConfigSite = spSite.OpenWeb();
                    }
                }
                
            }

            return cpConfigSite;
        }

        /// <summary>
        ///   Constructor for FarmDataStorage - for reading license keys.
        /// </summary>
        /// <param name="keyName"> string </param>
        public FarmDataStorage(string keyName)
        {
            _farm = SPFarm.Local;
            _keyName = keyName;
            _web = GetCPConfigurationWeb();
            // Until Load is called, values come from this fresh StringDataStorage rather than from
            // the stored key.
            _sds = new StringDataStorage(true);
        }
        /// <summary>
        ///   Constructor for FarmDataStorage
        /// </summary>
        /// <param name="keyName"> string </param>
        /// <param name="create">boolean</param>
        public FarmDataStorage(string keyName, bool create)
        {
            _farm = SPFarm.Local;
            _keyName = keyName;
            _web = GetCPConfigurationWeb();
            _sds = new StringDataStorage(true);
            // The key is written only when it is absent, so constructing with create never
            // overwrites stored licence data.
            if (create && !Exists)
                Save();
        }

        /// <summary>
        /// Dispose(false) releases nothing, so the web is released only when Dispose() is called.
        /// </summary>
        ~FarmDataStorage()
        {
            Dispose(false);
        }

        #region IDataStorage Members

        /// <summary>
        ///   Gets if an instance of the DataStorage object exists already.
        /// </summary>
        public bool Exists
        {
            get
            {
                // Checks the same store that Load reads and Save writes.
                if (_web == null)
                    return _farm.Properties.ContainsKey(_keyName);
                else
                    return _web.Properties.ContainsKey(_keyName);
            }
        }

        /// <summary>
        ///   Gets whether the current data has been modified from the data in the persistence object.
        /// </summary>
        public bool Changed
        {
            // Set by SetValue and cleared only by Load. Save leaves it as it is.
            get { return _Changed; }
        }

        /// <summary>
        ///   Loads the brabefen key with cp license key from the SharePoint Farm Properties bag.
        /// </summary>
        public void Load()
        {
            Brabefen.Licensing.Logging.Logger.Debug.Write("FarmDataStorage >> Load: Entered");

            var v = "";
            // Throws when the key is missing rather than returning empty data.
            if (_web == null)
            {
                if (!_farm.Properties.ContainsKey(_keyName))
                    throw new Exception("No ControlPoint key found on SharePoint farm.");

                v = _farm.Properties[_keyName].ToString();

            }
            else
            {
                if (!_web.Properties.ContainsKey(_keyName))
                    throw new Exception("No ControlPoint key found on ControlPoint Configuration Site.");

                v = _web.Properties[_keyName].ToString();
            }

            // Replaces the working storage with one built from the stored string, discarding
            // values that were set but not saved.
            _sds = new StringDataStorage(true, v);
            _sds.Load();
            _Changed = false;
        }


        /// <summary>
        ///   Returns the value of a field.
        /// </summary>
        /// <returns> string </returns>
        public string GetValue()
        {
            Brabefen.Licensing.Logging.Logger.Debug.Write("FarmDataStorage >> GetValue");

            return _sds.GetValue();
        }

        /// <summary>
        ///   Returns the value of the specified field.
        /// </summary>
        /// <param name="name"> string </param>
        /// <returns></returns>
        public string GetValue(string name)
        {
            var val = _sds.GetValue(name);
            Brabefen.Licensing.Logging.Logger.Debug.WriteFormat("FarmDataStorage >> GetValue: Key={0}", name);
            return val;
        }

        /// <summary>
        ///   Sets the value of the specified field.
        /// </summary>
        /// <param name="name"> string </param>
        /// <param name="value"> string </param>
        public void SetValue(string name, string value)
        {
            _Changed = true;
            Brabefen.Licensing.Logging.Logger.Debug.WriteFormat("FarmDataStorage >> SetValue: Key={0}", name);
            _sds.SetValue(name, value);
        }

        /// <summary>
        ///   Saves the brabefen key with cp license key on the SharePoint Farm Properties bag.
        /// </summary>
        public void Save()
        {
            Brabefen.Licensing.Logging.Logger.Debug.Write("FarmDataStorage >> Save: Entered");

            if (_web == null)
            {

                // The property change is persisted only by the following _farm.Update call.
                _farm.Properties[_keyName] = _sds.Value;
                _farm.Update();
            }
            else
            {
                // SharePoint can reject property bag updates made during a GET request unless
                // unsafe updates are allowed. The flag is reset right after the update.
                _web.AllowUnsafeUpdates = true;
                _web.Properties[_keyName] = _sds.Value;
                _web.Properties.Update();
                _web.AllowUnsafeUpdates = false;
            }
            Brabefen.Licensing.Logging.Logger.Debug.Write("FarmDataStorage >> Save: successfull.");
        }

        #endregion

        #region Implementation of IDisposable

        /// <summary>
        ///   Dispose all resources used by this class instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only managed SharePoint objects are held, so nothing is released when called from the
        /// finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_web != null)
                    _web.Dispose();

                if (_sds != null)
                {
                    _sds.Dispose();
                    // Nulling prevents a second Dispose from disposing the storage again.
                    _sds = null;
                }
            }
        }

        #endregion
    }
}
