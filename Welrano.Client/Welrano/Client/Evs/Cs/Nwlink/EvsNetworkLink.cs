/*
 * Defines a base for network links plus typed holders for named settings kept in a Hashtable. Each
 * holder stores its key and default in the base Property and its resolved value in val. load reads
 * the entry for the key, or the default when the entry is missing, and converts it to the holder's
 * type. save writes val back under the same key. The integer, short and boolean defaults are
 * passed as strings and parsed the same way as table entries, so a default that cannot be parsed
 * fails at load time.
 */
using System;
using System.Collections;

using Welrano.Client.Evs;
using Welrano.Client.Evs.Cs;
using Welrano.Client.Sys;

namespace Welrano.Client.Evs.Cs.Nwlink
{
	public abstract class EvsNetworkLink: EvsNetworkLinkObject
	{
		protected EvsNetworkLink() {}

		public abstract class Property
		{
			public string		name=null;
			public object		defVal=null;

			protected Property(string name, object defVal)
			{
				this.name = name;
				this.defVal = defVal;
			}

			abstract public void load(Hashtable properties);
			abstract public void save(Hashtable properties);
		};

		public class StringProperty: Property
		{
			public string val=null;
			
			public StringProperty(string name, string defVal): base(name, defVal)
			{
			}

			public override void load(Hashtable properties)
			{
				// A key that is missing and a key mapped to null behave the same, because the
				// Hashtable indexer returns null for both. An entry that is not a string makes the
				// cast throw.
				val = (string)(properties[name]==null ? defVal : properties[name]);
			}

			public override void save(Hashtable properties)
			{
				// A null value removes the key instead of storing null, so a later load falls back
				// to defVal.
				if (val != null)
				{
					properties[name] = val;
				}
				else
				{
					properties.Remove(name);
				}
			}
		}

		public class IntProperty: EvsNetworkLink.Property
		{
			public int val=0;

			public IntProperty(string name, string defVal): base(name, defVal)
			{
			}

			public override void load(Hashtable properties)
			{
				// For example, "8080" loads as 8080. Text that is not a number, or a value outside
				// the Int32 range, makes Parse throw.
				val = Int32.Parse((string)(properties[name]==null ? defVal : properties[name]));
			}

			public override void save(Hashtable properties)
			{
				properties[name] = val.ToString();
			}
		}

		public class ShortProperty: EvsNetworkLink.Property
		{
			public short val=0;
			
			public ShortProperty(string name, string defVal): base(name, defVal)
			{
			}
			
			public override void load(Hashtable properties)
			{
				// A value outside the Int16 range, such as "70000", makes Parse throw.
				val = Int16.Parse((string)(properties[name]==null ? defVal : properties[name]));
			}

			public override void save(Hashtable properties)
			{
				properties[name] = val.ToString();
			}
		}

		public class BooleanProperty: EvsNetworkLink.Property
		{
			public bool val=false;

			public BooleanProperty(string name, string defVal): base(name, defVal)
			{
			}

			public override void load(Hashtable properties)
			{
				string valStr=(string)(properties[name]==null ? defVal : properties[name]);
				// Convert.ToBoolean accepts "true" or "false" in any letter case and gives false
				// for null. Any other text throws.
				val = System.Convert.ToBoolean(valStr);
			}

			public override void save(Hashtable properties)
			{
				// The value is written as "True" or "False", which load parses back.
				properties[name] = val.ToString();
			}
		}

		public class ObjectProperty: Property
		{
			public object val=null;

			public ObjectProperty(string name, object defVal): base(name, defVal)
			{
			}

			public override void load(Hashtable properties)
			{
				// No cast or conversion is done, so any stored object, such as a credentials
				// object, passes through as it is.
				val = (properties[name]==null ? defVal : properties[name]);
			}

			public override void save(Hashtable properties)
			{
				if (val != null)
				{
					properties[name] = val;
				}
				else
				{
					properties.Remove(name);
				}
			}
		}
	}
}
