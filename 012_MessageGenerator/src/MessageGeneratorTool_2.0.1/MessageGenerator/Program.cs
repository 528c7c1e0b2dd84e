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
			Application.Run(new MessageGeneratorForm());
		}
	}
}
