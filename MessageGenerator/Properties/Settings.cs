/*
 * Holds the message generator's user settings and keeps them in one XML file through a custom
 * provider. Settings declares each value with its default. ApplicationSettingsBase asks
 * SettingsFileProvider for all values when they are first read, and hands it all of them on Save.
 * Every property change made while Init is false saves at once, so the whole file is rewritten
 * after each single change. The provider turns each value into element text: through the type's
 * invariant-culture converter when it parses strings (bool, decimal, string), otherwise as
 * serialized XML (StringCollection).
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace mirador.garnovex.message.generator.Properties
{
	/// <summary>
	/// The form's settings, user-scoped so that Save() keeps them. Numbers are decimal, as the
	/// NumericUpDowns bound to them (range -1..100, MaxLogSize 1..1024 KB).
	/// </summary>
	[SettingsProvider(typeof(SettingsFileProvider))]
	internal sealed class Settings : ApplicationSettingsBase
	{
		/// <summary>
		/// The cast holds because Synchronized returns the instance it was given, marked for locked
		/// value access; every caller shares this one object.
		/// </summary>
		public static Settings Default { get; } = (Settings)Synchronized(new Settings());

		/// <summary>
		/// Saves every change made outside Init: the bound controls write their value into the settings
		/// before the form's ValueChanged sees it, so the form's own Save() is skipped for them.
		/// </summary>
		protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The base call raises PropertyChanged first, so Program's read-back handlers refresh
			// the bound controls before the save runs.
			base.OnPropertyChanged(sender, e);
			// Init is read after the change has been applied. Setting Init to true therefore skips
			// its own save, and setting it back to false saves, which also writes every value
			// changed in between.
			if (!Init)
				Save();
		}

		/// <summary>
		/// Guard flag for OnPropertyChanged. It is stored with the other values whenever any save
		/// runs, so a true value saved that way starts the next run with automatic saving off.
		/// </summary>
		[UserScopedSetting, DefaultSettingValue(@"False")]
		public bool Init { get { return (bool)this["Init"]; } set { this["Init"] = value; } }

		[UserScopedSetting, DefaultSettingValue(@"USE_BROKER_SETTING")]
		public string FlowToDisk { get { return (string)this["FlowToDisk"]; } set { this["FlowToDisk"] = value; } }

		[UserScopedSetting, DefaultSettingValue(@"AUTO_ACKNOWLEDGE")]
		public string AckMode { get { return (string)this["AckMode"]; } set { this["AckMode"] = value; } }

		/// <summary>
		/// The default text is XmlSerializer output for a list with one name, and SelectedDest's
		/// default names that same entry.
		/// </summary>
		[UserScopedSetting, DefaultSettingValue(@"<?xml version=""1.0"" encoding=""utf-16""?><ArrayOfString xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><string>SampleQ1</string></ArrayOfString>")]
		public StringCollection Destinations { get { return (StringCollection)this["Destinations"]; } set { this["Destinations"] = value; } }

		/// <summary>
		/// Same single-entry default as Destinations, but a separate property, so the two lists
		/// change independently.
		/// </summary>
		[UserScopedSetting, DefaultSettingValue(@"<?xml version=""1.0"" encoding=""utf-16""?><ArrayOfString xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><string>SampleQ1</string></ArrayOfString>")]
		public StringCollection ListenDestinations { get { return (StringCollection)this["ListenDestinations"]; } set { this["ListenDestinations"] = value; } }

		[UserScopedSetting, DefaultSettingValue(@"SampleQ1")]
		public string SelectedDest { get { return (string)this["SelectedDest"]; } set { this["SelectedDest"] = value; } }

		[UserScopedSetting, DefaultSettingValue(@"SampleQ1")]
		public string SelectedListenDest { get { return (string)this["SelectedListenDest"]; } set { this["SelectedListenDest"] = value; } }

		[UserScopedSetting, DefaultSettingValue(@"True")]
		public bool Queue { get { return (bool)this["Queue"]; } set { this["Queue"] = value; } }

		[UserScopedSetting, DefaultSettingValue(@"True")]
		public bool ListenQueue { get { return (bool)this["ListenQueue"]; } set { this["ListenQueue"] = value; } }

		/// <summary>
		/// An empty default round-trips as an empty element, since the string converter reads ""
		/// back as "".
		/// </summary>
		[UserScopedSetting, DefaultSettingValue(@"")]
		public string DefaultFileName { get { return (string)this["DefaultFileName"]; } set { this["DefaultFileName"] = value; } }

		[UserScopedSetting, DefaultSettingValue(@"")]
		public string InitialDirectory { get { return (string)this["InitialDirectory"]; } set { this["InitialDirectory"] = value; } }

		[UserScopedSetting, DefaultSettingValue(@"MessageGenerator.log")]
		public string TraceResponseFile { get { return (string)this["TraceResponseFile"]; } set { this["TraceResponseFile"] = value; } }

		[UserScopedSetting, DefaultSettingValue(@"")]
		public string TraceResponseFileInitFolder { get { return (string)this["TraceResponseFileInitFolder"]; } set { this["TraceResponseFileInitFolder"] = value; } }

		[UserScopedSetting, DefaultSettingValue(@"localhost:2506")]
		public string ConnectionURLs { get { return (string)this["ConnectionURLs"]; } set { this["ConnectionURLs"] = value; } }

		[UserScopedSetting, DefaultSettingValue(@"Administrator")]
		public string DefaultUser { get { return (string)this["DefaultUser"]; } set { this["DefaultUser"] = value; } }

		[UserScopedSetting, DefaultSettingValue(@"Administrator")]
		public string DefaultPassword { get { return (string)this["DefaultPassword"]; } set { this["DefaultPassword"] = value; } }

		[UserScopedSetting, DefaultSettingValue(@"")]
		public string ClientID { get { return (string)this["ClientID"]; } set { this["ClientID"] = value; } }

		[UserScopedSetting, DefaultSettingValue(@"")]
		public string ConnectID { get { return (string)this["ConnectID"]; } set { this["ConnectID"] = value; } }

		[UserScopedSetting, DefaultSettingValue(@"True")]
		public bool Sequential { get { return (bool)this["Sequential"]; } set { this["Sequential"] = value; } }

		[UserScopedSetting, DefaultSettingValue(@"False")]
		public bool FaultTolerant { get { return (bool)this["FaultTolerant"]; } set { this["FaultTolerant"] = value; } }

		[UserScopedSetting, DefaultSettingValue(@"False")]
		public bool SelectorAtBroker { get { return (bool)this["SelectorAtBroker"]; } set { this["SelectorAtBroker"] = value; } }

		[UserScopedSetting, DefaultSettingValue(@"False")]
		public bool DurableMessageOrder { get { return (bool)this["DurableMessageOrder"]; } set { this["DurableMessageOrder"] = value; } }

		[UserScopedSetting, DefaultSettingValue(@"False")]
		public bool LoadBalancing { get { return (bool)this["LoadBalancing"]; } set { this["LoadBalancing"] = value; } }

		[UserScopedSetting, DefaultSettingValue(@"False")]
		public bool PersistentDelivery { get { return (bool)this["PersistentDelivery"]; } set { this["PersistentDelivery"] = value; } }

		[UserScopedSetting, DefaultSettingValue(@"False")]
		public bool Transacted { get { return (bool)this["Transacted"]; } set { this["Transacted"] = value; } }

		[UserScopedSetting, DefaultSettingValue(@"False")]
		public bool BulletedResponseMessages { get { return (bool)this["BulletedResponseMessages"]; } set { this["BulletedResponseMessages"] = value; } }

		[UserScopedSetting, DefaultSettingValue(@"True")]
		public bool TraceResponseMessages { get { return (bool)this["TraceResponseMessages"]; } set { this["TraceResponseMessages"] = value; } }

		[UserScopedSetting, DefaultSettingValue(@"True")]
		public bool TraceResponseMessagesToFile { get { return (bool)this["TraceResponseMessagesToFile"]; } set { this["TraceResponseMessagesToFile"] = value; } }

		/// <summary>
		/// Decimal defaults are parsed as invariant text, so "0" and "100" mean the same under any
		/// culture; the provider keeps that invariant form in the file.
		/// </summary>
		[UserScopedSetting, DefaultSettingValue(@"0")]
		public decimal ClientTransactionBufferSize { get { return (decimal)this["ClientTransactionBufferSize"]; } set { this["ClientTransactionBufferSize"] = value; } }

		[UserScopedSetting, DefaultSettingValue(@"100")]
		public decimal DefaultTxnBatchSize { get { return (decimal)this["DefaultTxnBatchSize"]; } set { this["DefaultTxnBatchSize"] = value; } }

		[UserScopedSetting, DefaultSettingValue(@"60")]
		public decimal FaultTolerantReconnectTimeout { get { return (decimal)this["FaultTolerantReconnectTimeout"]; } set { this["FaultTolerantReconnectTimeout"] = value; } }

		[UserScopedSetting, DefaultSettingValue(@"30")]
		public decimal InitialConnectTimeout { get { return (decimal)this["InitialConnectTimeout"]; } set { this["InitialConnectTimeout"] = value; } }

		[UserScopedSetting, DefaultSettingValue(@"0")]
		public decimal MonitorInterval { get { return (decimal)this["MonitorInterval"]; } set { this["MonitorInterval"] = value; } }

		[UserScopedSetting, DefaultSettingValue(@"0")]
		public decimal PingInterval { get { return (decimal)this["PingInterval"]; } set { this["PingInterval"] = value; } }

		[UserScopedSetting, DefaultSettingValue(@"3")]
		public decimal PrefetchCount { get { return (decimal)this["PrefetchCount"]; } set { this["PrefetchCount"] = value; } }

		[UserScopedSetting, DefaultSettingValue(@"1")]
		public decimal PrefetchThreshold { get { return (decimal)this["PrefetchThreshold"]; } set { this["PrefetchThreshold"] = value; } }

		[UserScopedSetting, DefaultSettingValue(@"64")]
		public decimal MaxLogSize { get { return (decimal)this["MaxLogSize"]; } set { this["MaxLogSize"] = value; } }
	}

	/// <summary>
	/// Keeps the settings in MessageGenerator/settings.xml in the user's application data folder, each
	/// value as text (through its type's converter, else as XML). Mono's own provider saves them empty.
	/// </summary>
	internal class SettingsFileProvider : SettingsProvider
	{
		/// <summary>
		/// Resolved once per process under the current user's application data folder; the
		/// MessageGenerator subfolder is created by SetPropertyValues on the first save.
		/// </summary>
		static readonly string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MessageGenerator", "settings.xml");

		/// <summary>
		/// Fixed name; assignments are ignored, so configuration cannot rename the provider.
		/// </summary>
		public override string ApplicationName { get { return "MessageGenerator"; } set { } }

		public override void Initialize(string name, NameValueCollection config)
		{
			// Passes the fixed name instead of the given one, so the provider always registers as
			// MessageGenerator.
			base.Initialize(ApplicationName, config);
		}

		public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection properties)
		{
			// A missing file gives an empty root, so every property keeps its default on a first
			// run; the whole file is parsed again on each call.
			XElement saved = File.Exists(file) ? XElement.Load(file) : new XElement("settings");
			SettingsPropertyValueCollection values = new SettingsPropertyValueCollection();
			foreach (SettingsProperty p in properties)
			{
				SettingsPropertyValue v = new SettingsPropertyValue(p);
				// Elements are matched by property name. A property with no element (e.g. a
				// setting absent from an older file) is left unset, so its declared default
				// applies.
				XElement e = saved.Element(p.Name);
				if (e != null)
				{
					// The same converter test as in SetPropertyValues picks the format, so each
					// value reads back the way it was written: "True" through the boolean
					// converter, the list's XML through XmlSerializer.
					TypeConverter c = TypeDescriptor.GetConverter(p.PropertyType);
					v.PropertyValue = c.CanConvertFrom(typeof(string)) ? c.ConvertFromInvariantString(e.Value)
						: new XmlSerializer(p.PropertyType).Deserialize(new StringReader(e.Value));
				}
				// Every requested property is added, found or not, so the caller gets one value
				// per property.
				values.Add(v);
			}
			return values;
		}

		public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection values)
		{
			// A fresh root holds only the values passed in; anything else in the old file is
			// dropped when the file is overwritten.
			XElement root = new XElement("settings");
			foreach (SettingsPropertyValue v in values)
			{
				TypeConverter c = TypeDescriptor.GetConverter(v.Property.PropertyType);
				StringWriter xml = new StringWriter();
				// Only types without a string converter are serialized here, e.g.
				// StringCollection, whose XML text becomes the element's content and is escaped by
				// XElement.
				if (!c.CanConvertFrom(typeof(string)))
					new XmlSerializer(v.Property.PropertyType).Serialize(xml, v.PropertyValue);
				// Converter-backed values are written as invariant text, e.g. decimal 64 becomes
				// "64" and bool true becomes "True".
				root.Add(new XElement(v.Name, c.CanConvertFrom(typeof(string)) ? c.ConvertToInvariantString(v.PropertyValue) : xml.ToString()));
			}
			// Creates the MessageGenerator folder if it is absent and does nothing if it exists;
			// the save below needs the folder to be there.
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			// Overwrites the whole file with the new root.
			root.Save(file);
		}
	}
}
