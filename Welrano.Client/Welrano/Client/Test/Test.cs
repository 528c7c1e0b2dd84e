using System;
using System.IO;
using System.Collections;

namespace Welrano.Client.Test
{
	/// <summary> A base test class.
	/// 
	/// </summary>
	public abstract class Test
	{
		protected System.IO.TextWriter writer;
		protected bool verbose = false;
		protected bool debug = false;
		
		/// <summary> Constructor.
		/// 
		/// </summary>
		protected Test():base()
		{
			writer = System.Console.Out;
		}
		
		/// <summary> Parse input properties.
		/// 
		/// </summary>
		private void  parseProps(System.Collections.Hashtable props)
		{
		    System.String sTmp;
            // A missing key leaves the default; any value other than "true", in any letter case,
            // sets false.
            sTmp = (System.String)props["verbose"];
		    if (sTmp != null)
                verbose = String.Equals(sTmp.ToLower(),"true");
            sTmp = (System.String)props["debug"];
			if (sTmp != null)
                debug = String.Equals(sTmp.ToLower(),"true");
		}
		
		/// <summary> Initialize.
		/// 
		/// </summary>
		protected void  initialize(System.IO.TextWriter writer, System.Collections.Hashtable props)
		{
			// A null writer keeps the console output set by the constructor.
			if (writer != null)
				this.writer = writer;
			parseProps(props);
		}
		
		/// <summary> Write test step information.
		/// 
		/// </summary>
		protected void  step(System.String s)
		{
			if (verbose)
				writer.WriteLine(s);
		}
		
		/// <summary> Write test information.
		/// 
		/// </summary>
		protected void  info(System.String s)
		{
			if (verbose)
				writer.WriteLine(s);
		}
		
		/// <summary> Write successful message.
		/// 
		/// </summary>
		protected void  success(System.String s)
		{
			if (verbose)
				writer.WriteLine("OK " + s);
		}
		
		/// <summary> Write failure message.
		/// 
		/// </summary>
		protected void  failure(System.String s)
		{
			// Always printed, even when verbose is off, and then thrown so the test stops at the
			// first failure.
			writer.WriteLine("FAILURE! - " + s);
			throw new System.Exception(s);
		}
	}
}
