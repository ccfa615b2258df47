using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Win32;
using System.Reflection;

namespace AppSettingsLibrary
{
    /// <summary>
    /// Retrieve and persist settings in the registry of the following type
    /// ByteArray, Boolean, DateTime, Double, Int16, Int32, Int64, String, TimeSpan
    /// </summary>
    public class AppSettingsCore
    {
        private string mApplicationName;
        private string mCompanyName;
        private Exception mResetIfInvalidEx;
        private XmlWriterSettings mSettings;

        public AppSettingsCore(string ApplicationName, string CompanyName = null)
        {
            // constructor - pass in the Application name and the company name. This can be your website name
            // or the name of your customer if providing a bespoke solution for a customer. CompanyName is optional
            // if no company name is provided then the company name from the assembly's file version info is used.

            this.mApplicationName = ApplicationName;

            // write settings to HKCUSoftware\[CompanyName]\[ApplictionName]\[SettingName]

            this.mCompanyName = string.IsNullOrEmpty(CompanyName) ? FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).CompanyName : CompanyName;

            // Move a legacy settings file into the registry; a failure is kept for ResetIfInvalid.
            try
            {
                ImportLegacySettingsFile();
            }
            catch (Exception ex)
            {
                this.mResetIfInvalidEx = ex;
                LogAssemblyException(ex.ToString());
            }
        }

        // Open registry key and return a base registry key
        private RegistryKey OpenRegistryBaseKey()
        {
            var userRoot = Registry.CurrentUser;
            var subkey = @"Software\";
            using (var regKey = userRoot.CreateSubKey(subkey))  // open base key
            {
                // Software (missing in a fresh Mono registry), the company and application subkeys
                // are created when they don't exist yet.
                using (var companyKey = regKey.CreateSubKey(this.mCompanyName))
                {
                    // The parent keys are closed here, but the returned child handle stays open.
                    // The caller owns and disposes it.
                    return companyKey.CreateSubKey(this.mApplicationName);   // return base key
                }
            }
        }

        // Get setting
        /// <summary>
        /// Returns the setting stored in the registry
        /// or [defaultValue] if the registry value doesn't exist
        /// </summary>
        /// <typeparam name="T">defaultValue's type</typeparam>
        /// <param name="defaultValue">The default value to return if the registry key doesn't exist</param>
        /// <returns>type T</returns>
        public T GetSetting<T>(T defaultValue)
        {
            T valobj = defaultValue;   // initialise with default value which may be null but can be overwritten

            // The runtime type of the default is checked, so a null default always goes to the
            // general XML path.
            Type dataType = valobj == null ? null : valobj.GetType();

            if (dataType == typeof(TimeSpan))
            {
                var time = (TimeSpan)(object)defaultValue;    // box value type
                // A TimeSpan is stored as Int64 ticks, e.g. 1.5 seconds is stored as 15000000.
                return (T)(object)TimeSpan.FromTicks(GetSettingImplementation<Int64>(time.Ticks));
            }
            

            // All other types
            return GetSettingImplementation<T>(defaultValue);

        }

        private T GetSettingImplementation<T>(T defaultValue)
        {
            try
            {
                string settingName = GetSettingNameFromCallStack("get_");   // get functions caller name

                using (RegistryKey baseRegistryKey = OpenRegistryBaseKey())
                {

                    // Deserialize the value that's already been written to the registry for settingName
                    var serializedValue = (string)baseRegistryKey.GetValue(settingName);
                    // A missing value returns the default without attempting to deserialize.
                    if (serializedValue == null)
                        return defaultValue;
                    using (var stringReader = new StringReader(serializedValue))
                    {
                        using (var reader = new XmlTextReader(stringReader))
                        {
                            reader.Namespaces = false;
                            // Registry text containing a DTD throws, and the default is returned.
                            reader.DtdProcessing = DtdProcessing.Prohibit;
                            return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Application reading registry. Exception raised type: " + ex.ToString());
                return defaultValue;   // no settings in app - return default
            }
        }

        /// <summary>
        /// Set setting in registry.
        /// Throws System.IO.IOException if ReadOnlyMode is set.
        /// </summary>
        /// <typeparam name="T">value's type</typeparam>
        /// <param name="value">The value you want to persist in the registry</param>
        public void SetSetting<T>(T value)
        {
            // The compile-time type decides here, so only a value passed with T as TimeSpan is
            // stored as ticks.
            Type dataType = typeof(T);

            if (dataType == typeof(TimeSpan))
            {
                var time = (TimeSpan)(object)value;    // box value type
                SetSettingImplementation<Int64>(time.Ticks);
            }
            else
            {
                SetSettingImplementation<T>(value);
            }
        }

        // Get the setting name by taking a prefix such as get_/set_ and access the stack trace from
        // the StackTrace class. The call stack will then be iterated over, and from there it'll locate the
        // first occurance of the stack frame containing the settings method name. Once found will then strip off the
        // prefix using the Replace method
        private string GetSettingNameFromCallStack(string prefix)
        {
            var st = new StackTrace();
            StackFrame[] frames = st.GetFrames();

            foreach (StackFrame frame in frames)
            {
                // Frames are walked from the innermost outward, so the nearest method whose name
                // starts with the prefix wins. Replace strips every occurrence of the prefix, e.g.
                // "set_Width" becomes "Width".
                if (frame.GetMethod().Name.StartsWith(prefix))
                {
                    return frame.GetMethod().Name.Replace(prefix, string.Empty);
                }
            }

            // Reached when no such method is on the stack, so setting access must happen inside a
            // property accessor.
            throw new IOException("Setting doesn't exist in call stack.");
        }

        public bool ReadOnlyMode { get; set; }

        // Private write setting implementation - write setting to registry
        // Throws IOException
        // Throws SystemException
        // Throws SecurityException
        // Throws UnauthorizedAccessException
        private void SetSettingImplementation<T>(T value, string settingName = null, Type valueType = null)
        {
            // Checked before the name lookup or any registry access.
            if (ReadOnlyMode)
            {
                throw new IOException("AppSettings is read only.");
            }
            

            if (string.IsNullOrEmpty(settingName) == true)
                settingName = GetSettingNameFromCallStack("set_");   // get caller property name


            using (RegistryKey baseRegistryKey = OpenRegistryBaseKey())
            {

                using (var sw = new StringWriter())
                {
                    using (XmlWriter writer = XmlWriter.Create(sw, Settings))
                    {
                        // The legacy import passes the value's own type, so that GetSetting can read it back.
                        new XmlSerializer(valueType ?? typeof(T)).Serialize(writer, value);
                        baseRegistryKey.SetValue(settingName, sw.ToString(), RegistryValueKind.String);
                    }
                }
            }
        }

        /// <summary>
        /// [Deprecated]
        /// 
        /// Legacy method which used to be used if the XML backed settings file
        /// was corrupt.
        /// </summary>
        /// <returns></returns>
        [System.Obsolete("Legacy method which used to be used if the XML backed settings file was corrupt")]
        public Exception ResetIfInvalid()
        {
            return mResetIfInvalidEx;
        }

        // Log an exception together with the time and the application name
        private void LogAssemblyException(string errMsg)
        {
            // The result has the form "[<UTC time>] <App>: <message>".
            string[] parts = new string[6];
            parts[0] = "[";
            parts[1] = DateTime.UtcNow.ToString();
            parts[2] = "] ";
            parts[3] = this.mApplicationName;
            parts[4] = ": ";
            parts[5] = errMsg;
            Debug.WriteLine(string.Concat(parts));
        }

        // The full file directory path where the objects are stored on disk using XmlSerializer
        private string ApplicationFilePath
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\" + this.mCompanyName + "\\";
            }
        }

        // Define/set file path for the application using Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
        // directory along with file name
        private string ApplicationFile
        {
            get
            {
                // Example: "<AppData>\<Company>\<App>.settings".
                return ApplicationFilePath + this.mApplicationName + ".settings";
            }
        }

        // Move the settings of the legacy XML settings file into the registry and delete the file
        private void ImportLegacySettingsFile()
        {
            // Serializes imports on this instance, so two calls cannot read and delete the file at
            // the same time.
            lock (this)
            {
                if (File.Exists(ApplicationFile))
                {
                    using (var reader = new XmlTextReader(ApplicationFile))
                    {
                        reader.Namespaces = false;
                        reader.DtdProcessing = DtdProcessing.Prohibit;
                        while (reader.Read())
                        {
                            if (reader.IsStartElement())
                            {
                                // "Settings" is the root element. Every other element is one
                                // setting named by its tag.
                                if (reader.Name != "Settings")
                                {
                                    string settingName = reader.Name;
                                    // The type attribute must be a type name that Type.GetType can
                                    // resolve.
                                    string typeName = reader.GetAttribute("type");
                                    // Moves the reader onto the element's content before it is
                                    // deserialized.
                                    reader.Read();
                                    Type dataType = Type.GetType(typeName, false);
                                    if (dataType == typeof(TimeSpan))
                                    {
                                        var time = TimeSpan.FromTicks((Int64)new XmlSerializer(typeof(Int64)).Deserialize(reader));
                                        SetSettingImplementation<Int64>(time.Ticks, settingName);
                                    }
                                    else
                                    {
                                        object value = new XmlSerializer(dataType).Deserialize(reader);
                                        SetSettingImplementation<object>(value, settingName, dataType);
                                    }
                                }
                            }
                        }
                    }
                    // The file is deleted only after every element has been written. Any exception
                    // leaves it in place for another attempt.
                    File.Delete(ApplicationFile);
                }
            }
        }

        private XmlWriterSettings Settings
        {
            get
            {

                // Created once on first use and reused for every write.
                if (this.mSettings == null)
                {
                    this.mSettings = new XmlWriterSettings();
                    this.mSettings.Indent = true;
                    this.mSettings.OmitXmlDeclaration = true;
                    this.mSettings.NewLineOnAttributes = false;
                    // Line breaks inside values are written as character entities, so they survive
                    // being read back.
                    this.mSettings.NewLineHandling = System.Xml.NewLineHandling.Entitize;
                }

                return this.mSettings;

            }
        }

        internal sealed class TypedValue
        {
            public TypedValue(object value, Type valueType)
            {
                this.value = value;
                this.ValueType = valueType;
            }

            public object value { get; set; }

            public Type ValueType { get; set; }
        }
    }
}
