using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using System.Configuration;
using System.Reflection;
using System.Windows;

using iRRX;

namespace IdentifyPages.Rul
{
	/// <summary>
	/// Contains base class definition and methods to be used by rulesets.
	/// </summary>
	public abstract class RulesetBase : iRRX.iRSnet
	{
		#region Fields

		// The assembly's configuration.
		private Configuration _config;

		// True if the object was successfully created.
		private bool _isCreated;

		// Event name and optional data.
		private object _objEvent;

		// The client specific event.
		private event EventHandler EventHandlers;

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		public RulesetBase()
		{
			// Configure the default.
			SetConfigBase();

			// Successful construction.
			_isCreated = true;
		}

		#endregion

		#region Abstract Methods

		/// <summary>
		/// Abstract method for determining if the ruleset can be closed.
		/// </summary>
		/// <returns>
		/// True to allow closing the ruleset.
		/// </returns>
		public abstract bool CanCloseRS();

		/// <summary>
		/// Abstract method for getting the DCO map for opening or closing a ruleset.
		/// </summary>
		/// <param name="strRuleID">The ID of the opening or closing rule.</param>
		/// <param name="openEvent">True for the opening rule, false for the closing rule.</param>
		/// <returns>The serialized DCO map.</returns>
		public abstract string GetDCOMap(string strRuleID, bool openEvent);

		/// <summary>
		/// Abstract method for getting the serialized ruleset object.
		/// </summary>
		/// <returns>The serialized ruleset object.</returns>
		public abstract string GetRuleset();

		/// <summary>
		/// Abstract method for getting the ruleset control.
		/// </summary>
		/// <returns>The control for the ruleset.</returns>
		public abstract object GetRulesetControl();

		/// <summary>
		/// Abstract method for getting the ruleset results.
		/// </summary>
		/// <returns>The ruleset result.</returns>
		public abstract object GetUIResult();

		/// <summary>
		/// Abstract method for receiving a new DCO map that was received by an open or close rule in the ruleset.
		/// </summary>
		/// <param name="strRuleID">The ID of the opening or closing rule.</param>
		/// <param name="oValue">The DCO map for the rule.</param>
		/// <param name="openEvent">True when the map is for an opening rule, false when for the closing rule.</param>
		public abstract void OnNewDCOMap(string strRuleID, string oValue, bool openEvent);

		/// <summary>
		/// Abstract method for when the user elected to use a ruleset.
		/// </summary>
		/// <returns>
		/// The result of showing the ruleset.
		/// </returns>
		public abstract Int32 ShowRuleset();

        #endregion

        #region Methods

        /// <summary>
        /// Method to store a setting value in the .config file.
        /// </summary>
        /// <typeparam name="T">The type of object.</typeparam>       
        /// <param name="settingName">The .appconfig file setting identifier.</param>
        /// <param name="Value">The value to store.</param>
        internal void AppData<T>(string settingName, T Value)
        {
            // See if it exists. 
            KeyValueConfigurationElement setting;
            // The collection indexer returns null for a missing key rather than throwing.
            setting = _config.AppSettings.Settings[settingName];

            // Create if it doesn't exist.
            if (setting == null)
            {
                // Add new.
                _config.AppSettings.Settings.Add(settingName, Value.ToString());
            }
            else
            {
                // Update existing.
                setting.Value = Value.ToString();
            }

            // Save the changes to the configuration file.
            _config.Save();
        }

        // This data method looks always at the customized setting first.
        internal String AppString(String settingName, Boolean defaultIfNotFound = false)
        {
            // Error trap.
            try
            {
                // See if it exists. 
                KeyValueConfigurationElement setting = _config.AppSettings.Settings[settingName];

                // Return the stored value if it exists.
                if (setting != null)
                {
                    // Return the stored value.
                    return setting.Value;
                }
                else
                {
                    // Return the default.
                    if (defaultIfNotFound)
                    {
                        // Return the default.
                        return Properties.Settings.Default[settingName].ToString();
                    }
                    else
                    {
                        // No value.
                        return null;
                    }
                }
            }
            catch
            {
                // No value.
                return null;
            }
        }

        /// <summary>
        /// Helper method to get the configuration for the current assembly.
        /// </summary>
        /// <param name="strPath">Path or filename (optional).</param>
        private void SetConfigBase(string strPath = null)
        {
            // Set the configuration.
            _config = null;
            // This is the location of the plug-in assembly, not the host executable. Its settings
            // file therefore sits beside the plug-in, e.g. Foo.dll pairs with Foo.dll.config.
            string strLoc = System.Reflection.Assembly.GetExecutingAssembly().Location;
            string strName = System.IO.Path.GetFileName(strLoc);
            // This stays true when no path is passed, when opening throws, or when the result is
            // null. In all those cases the file next to the assembly is used instead.
            bool defaultSet = true;
            try
            {
                // If they passed something in.
                if (strPath != null)
                {
                    // If they sent the whole filename, strip it off.
                    if (strPath.EndsWith(strName, StringComparison.InvariantCultureIgnoreCase) == true)
                    {
                        // Null out the file name.
                        strPath = strPath.Substring(0, strPath.Length - strName.Length);
                    }

                    // Add the backslash if it isn't there.
                    if (strPath.EndsWith(@"\") == false && strPath.EndsWith("/") == false)
                    {
                        // Add trailing backslash.
                        strPath += "\\";
                    }

                    // Open the assembly's config file through a mapped configuration.
                    ExeConfigurationFileMap map = new ExeConfigurationFileMap();
                    // For example, a path of "cfg" with assembly "Foo.dll" becomes
                    // "cfg\Foo.dll.config".
                    map.ExeConfigFilename = String.Format("{0}{1}.config", strPath, strName);

                    // Open the mapped configuration to get the config setting we need to modify.
                    _config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);

                    // If we were able to get the configuration, then leave this if block.
                    defaultSet = _config == null;
                }
            }
            catch
            {
                // Want to eat the exception.
                defaultSet = true;
            }

            // If we did not get the configuration, use the default.
            if (defaultSet == true)
            {
                // Open the assembly's config file next to the assembly.
                ExeConfigurationFileMap map = new ExeConfigurationFileMap();
                // This open is outside the try block, so a failure here propagates to the caller,
                // including the constructor.
                map.ExeConfigFilename = String.Format("{0}.config", strLoc);

                // Open the mapped configuration to get the config setting we need to modify.
                _config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            }
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~RulesetBase()
        {
            // Cleanup.
            try
            {
                // Clear to garbage collect for this.
                _config = null;

                // If object was successfully created.                
                if (_isCreated == true)
                {
                    // Cleanup the instance.
                    CleanUp();
                }
            }
            catch { }
        }

        /// <summary>
        /// Called by the finalizer to cleanup the current object.
        /// </summary>
        internal virtual void CleanUp()
        {
            // Call collection method.
            this.Collect();
        }

        /// <summary>
        /// Method called for collecting memory and references for the current instance.
        /// </summary>
        internal void Collect()
        {
            // Error trap.
            try
            {
                // Perform garbage collection.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            catch { }
        }

        #endregion

        #region iRSnet Implementation

        /// <summary>
        /// Event handlers registered by client code to receive event messages.
        /// </summary>
        /// <seealso cref="iRSnet.Get(string)" />
        /// <seealso cref="iRSnet.Set(string,object)" />
        public event EventHandler CallBackEvent
        {
            // Lock-free add. It reads the current delegate, builds a combined copy and swaps it in
            // only if no other thread replaced the field in between; otherwise it retries with the
            // newer value, so concurrent subscriptions are never lost.
            add
            {
                EventHandler handler = this.EventHandlers;
                EventHandler assumed;
                do
                {
                    assumed = handler;
                    EventHandler newEvtHandler = (EventHandler)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref this.EventHandlers, newEvtHandler, assumed);
                } while (handler != assumed);
            }
            // Same retry loop as add. Delegate.Remove returns the list unchanged when the handler
            // was never registered, so removing an unknown handler leaves the list as it was.
            remove
            {
                EventHandler handler = this.EventHandlers;
                EventHandler assumed;
                do
                {
                    assumed = handler;
                    EventHandler newEvtHandler = (EventHandler)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref this.EventHandlers, newEvtHandler, assumed);
                } while (handler != assumed);
            }
        }

        /// <summary>
        /// Fires an event implemented by client code that is registered via the CallbackEvent event.
        /// </summary>
        internal void FireEvent(String strName, Object Data = null)
        {
            // If there is optional callback data.
            if (Data != null)
            {
                // Set the array data.
                object[] objdata = {
									   //1st parameter is the name of the ruleset design event to fire.
									   strName,
									   //2nd parameter is the custom object to pass back in the notification event.
									   Data,
								   };
                // With data, Get("Event") returns a two-element object array of name and data.
                // Without data it returns a plain string, so handlers have to test the type.
                _objEvent = objdata;
            }
            else
            {
                // Notify with just the event name.
                _objEvent = strName;
            }

            // Notify the registered handlers.
            EventHandler handlers = EventHandlers;
            if (handlers != null)
            {
                // Handlers get EventArgs.Empty and no payload. They must call Get("Event") to read
                // what fired, which is why _objEvent is assigned before this call.
                handlers(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns the value of a parameter that the base class does not handle.
        /// Derived classes override this to supply their own values.
        /// </summary>
        /// <param name="strName">The name of the ruleset parameter.</param>
        public virtual object OnGet(string strName)
        {
            // Not the event.
            return null;
        }

        /// <summary>
        /// Returns the value of a named ruleset parameter to the client.
        /// </summary>
        /// <param name="strName">The name of the ruleset parameter.</param>
        /// <seealso cref="CallBackEvent"/>
        /// <seealso cref="iRSnet.Set(string,object)"/>
        public Object Get(string strName)
        {
            // Names are matched exactly and case-sensitively. Anything unmatched goes to the DCO
            // map prefix checks and then to OnGet.
            switch (strName)
            {
                case "CanClose":
                    return this.CanCloseRS();
                case "Event":               
                    return _objEvent;
                case "ObjectTypes":
                    return "B";
                case "Ruleset":
                    return GetRuleset();
                case "UIControl":
                    return GetRulesetControl();
                case "UIResult":
                    return GetUIResult();
                default:

                    // Check for opening/closing map.
                    if (strName.StartsWith("DCOMapOpenRule:"))
                    {
                        // The rule ID is everything after the colon. A bare "DCOMapOpenRule:"
                        // yields an empty ID.
                        string strId = strName.Substring("DCOMapOpenRule:".Length);
                        return GetDCOMap(strId, true);
                    }
                    else if (strName.StartsWith("DCOMapCloseRule:"))
                    {
                        string strId = strName.Substring("DCOMapCloseRule:".Length);
                        return GetDCOMap(strId, false);
                    }
                    else
                    {
                        // Get the data.
                        return OnGet(strName);
                    }
            }
        }

        /// <summary>
        /// Receives a parameter value that the base class does not handle.
        /// Derived classes override this to store their own values.
        /// </summary>
        /// <param name="strName">The name of the ruleset parameter.</param>
        /// <param name="oValue">The data value.</param>
        /// <seealso cref="iRSnet.Get(string)"/>
        public virtual void OnSet(string strName, object oValue)
        {
        }

        /// <summary>
        /// Receives a named value from the client.
        /// </summary>
        /// <param name="strName">The name of the ruleset parameter.</param>
        /// <param name="oValue">The data value.</param>
        /// <seealso cref="iRSnet.Get(string)"/>
        public void Set(string strName, Object oValue)
        {
            // Configuration base name.
            if (strName == "ConfigBase")
            {
                // Set the path.
                if (oValue is string)
                {
                    // Set the base.
                    SetConfigBase((string)oValue);
                }
                // This returns without reaching OnSet. A non-string value is ignored, and the
                // current configuration is kept.
                return;
            }

            // If it is the rule name.
            else if (strName.StartsWith("DCOMapOpenRule:"))
            {
                // A non-string map value is dropped silently. Derived classes never see DCO map
                // names through OnSet.
                if (oValue is string)
                {
                    OnNewDCOMap(strName.Substring("DCOMapOpenRule:".Length), oValue as string, true);
                }
                // This returns here so the prefixed name is never also passed to OnSet.
                return;
            }
            else if (strName.StartsWith("DCOMapCloseRule:"))
            {
                if (oValue is string)
                {
                    OnNewDCOMap(strName.Substring("DCOMapCloseRule:".Length), oValue as string, false);
                }
                return;
            }

            // Set the data.
            else
            {
                // Set the data.
                OnSet(strName, oValue);
            }
        }

        #endregion
    }
}
