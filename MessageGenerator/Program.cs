using System;
using System.Windows.Forms;

namespace mirador.garnovex.message.generator
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			MessageGeneratorForm form = new MessageGeneratorForm();
			// Mono's bindings do not follow their data source: read a changed setting back into its controls
			Properties.Settings.Default.PropertyChanged += (s, e) => readBack(form, e.PropertyName);
			Application.Run(form);
		}

		/// <summary>
		/// DataBindings lists only a control's own bindings, so the walk recurses into every child
		/// to reach each binding on the changed setting.
		/// </summary>
		static void readBack(Control c, string name)
		{
			foreach (Binding b in c.DataBindings)
				if (b.BindingMemberInfo.BindingField == name)
				{
					try { b.ReadValue(); }
					catch (ArgumentException) { }	// a value the control refuses is left out, as .NET's formatting bindings do
				}
			foreach (Control child in c.Controls)
				readBack(child, name);
		}
	}
}
