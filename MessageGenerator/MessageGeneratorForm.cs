/*
 * Composes messages from typed text or a chosen file, serializes each into XML through MessageRoot
 * and hands it to JMSAccess for sending, while tracing connection changes, exceptions and received
 * messages to a rich-text pane and, optionally, a log file. Control values flow two ways: data
 * bindings and ValueChanged persist them into Properties.Settings.Default, and setProperty mirrors
 * them into the Props hashtable. The settings' Init flag suppresses saving while the constructor
 * fills the dropdowns, and it is cleared only once JMSAccess exists. Notifications arrive through
 * the Raise* methods, which marshal onto the UI thread, fire the form's own events and land in the
 * Process* handlers wired in the constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Text;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using Welrano.Jms;
using Welrano.Client.Jms.Impl.Ext;
using Khendys.Controls;
using log4net;
using mirador.garnovex.utilities;

namespace mirador.garnovex.message.generator
{
	/// <summary>
	/// Main form for composing, sending and tracing JMS messages.
	/// </summary>
	public class MessageGeneratorForm : System.Windows.Forms.Form, IJMSAccessDisplay, IProcessTrace
	{
		/// <summary>
		/// One serializer for MessageRoot, reused for every send; it writes through sr into
		/// msgBuffer.
		/// </summary>
		private XmlSerializer xmlSer = new XmlSerializer(typeof(MessageRoot));
		/// <summary>
		/// Holds the serialized XML of the message being sent. createMessageRoot clears and refills
		/// it, then sendMessage passes it to jmsAccess together with the MessageRoot.
		/// </summary>
		private StringBuilder msgBuffer = new StringBuilder();
		/// <summary>
		/// Writer over msgBuffer, so anything xmlSer writes into sr ends up in the buffer. It is
		/// bound in the constructor before any send can happen.
		/// </summary>
		private StringWriter sr;

		/// <summary>
		/// Key/value copy of connection and message options taken from the controls. setProperty is
		/// its only writer in this form, and keys are control or settings names such as
		/// "PingInterval" or "DestChanged".
		/// </summary>
		private Hashtable props = new Hashtable();

		public Hashtable Props
		{
			get { return props;  }
			set { props = value;  }
		}

		/// <summary>
		/// Created once in the constructor with this form as its display. Connect, send, cleanUp
		/// and loadFactoryDefaults all go through this instance.
		/// </summary>
		private JMSAccess jmsAccess;

		internal JMSAccess JmsAccess
		{
			get { return jmsAccess; }
			set { jmsAccess = value; }
		}

		/// <summary>
		/// Writer for the trace file. It is null when validateLogFile fails, and it is replaced
		/// when the user picks a different trace file.
		/// </summary>
		private StreamWriter logFile;

		/// <summary>
		/// Constructor.
		/// </summary>
		public MessageGeneratorForm()
		{

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			sr = new StringWriter(msgBuffer);
			// Setting DataSource on the combos raises SelectedIndexChanged, and Init tells that
			// handler and processDestinationChange not to write or save settings while the initial
			// values are loaded.
			Properties.Settings.Default.Init = true;
			// Order matters: the dropdowns must be filled before fillFactoryProperties, which
			// casts cmb_FlowToDisk.SelectedItem to FlowToDisk.
			InitializeDropDownLists();
			selectMessageSource();
			fillFactoryProperties();

			// These events are raised only through this form's On* methods, so subscribing the
			// form's own Process* handlers routes every JMS and trace notification into
			// WriteTraceMessage or ProcessException.
			JMSException += new EventHandler<JMSExceptionEventArgs>(ProcessJMSException);
			JMSConnectionState += new EventHandler<JMSConnectionStateEventArgs>(ProcessJMSConnectionState);
			JMSMessage += new EventHandler<JMSMessageEventArgs>(ProcessJMSMessage);
			WriteTrace += new EventHandler<WriteTraceEventArgs>(ProcessWriteTrace);
			TraceException += new EventHandler<TraceExceptionEventArgs>(ProcessTraceException);

			jmsAccess = new JMSAccess(this, Properties.Settings.Default);
			// Cleared only after JMSAccess is built; from here on, selection changes are
			// persisted.
			Properties.Settings.Default.Init = false;

			// The folder comes from the save dialog's initial directory, which the designer takes
			// from the TraceResponseFileInitFolder setting.
			String folder = sfd_TraceResponseFile.InitialDirectory;
			String file = Properties.Settings.Default.TraceResponseFile;
			this.logFile = validateLogFile(folder, file);
	
		}

		/// <summary>
		/// Resolves the trace file path, creates the folder and file when missing, and returns a
		/// writer. On any exception it reports through ProcessException and returns null. Example:
		/// folder "D:\t" with file "trace.log" gives "D:\t\trace.log". A file such as "C:\x\a.log",
		/// or one starting with \\ or //, counts as absolute, and the folder is ignored.
		/// </summary>
		StreamWriter validateLogFile(String logFolder, String logFile)
		{
			StreamWriter retval = null;
			try
			{
				FileInfo fi = null;

				// The Length > 1 test guards the index [1] used for the drive-letter check. A null
				// or one-character name stays non-absolute.
				bool fileOnly = false;
				// check for a local path in the file
				if ((logFile != null) && logFile.Length > 1)
				{
					// check if it is an absolute path
					if (logFile.StartsWith("\\\\") || logFile.StartsWith("//") || logFile.ToCharArray()[1] == ':')
						fileOnly = true; // it is an absolute file path, ignore folder passed
				}

				// With an empty or null folder the name is used as given, so a relative name
				// resolves against the current directory. A null name makes FileInfo throw, which
				// the catch below reports.
				if ((logFolder != null) && (!(logFolder.Equals(""))) && !fileOnly)
				{
					// check if the directory exists, create it if it does not
					if (!Directory.Exists(logFolder))
						Directory.CreateDirectory(logFolder);
					fi = new FileInfo(logFolder + "\\" + logFile);
				}
				else
				{
					fi = new FileInfo(logFile);
				}

				// Create returns an open FileStream, so it is disposed at once and the file is not
				// held open when CreateStreamWriter opens it.
				if (!(fi.Exists))
					fi.Create().Dispose();
				retval = Utilities.CreateStreamWriter(fi.FullName);
			}
			catch (Exception ex)
			{
				this.ProcessException("MessageGeneratorForm()", ex);
			}
			return retval;
		}

		/// <summary>
		/// Enum.Parse ignores case, but a saved FlowToDisk or AckMode string that matches no enum
		/// name throws. Nothing here catches that, so the exception leaves the constructor.
		/// </summary>
		private void InitializeDropDownLists()
		{
			cmb_FlowToDisk.DataSource = Enum.GetValues(typeof(FlowToDisk));
			cmb_FlowToDisk.SelectedItem = Enum.Parse(typeof(FlowToDisk), Properties.Settings.Default.FlowToDisk, true);

			cmb_AckMode.DataSource = Enum.GetValues(typeof(JMSAckMode));
			cmb_AckMode.SelectedItem = Enum.Parse(typeof(JMSAckMode), Properties.Settings.Default.AckMode, true);

			InitializeDestinationList(cmb_Destinations,Properties.Settings.Default.SelectedDest, Properties.Settings.Default.Destinations);
			InitializeDestinationList(cmb_ListenDestinations, Properties.Settings.Default.SelectedListenDest, Properties.Settings.Default.ListenDestinations);
		}

		/// <summary>
		/// Binds the saved StringCollection directly and selects the saved destination only when
		/// the list contains it. Otherwise the binding's default selection stays.
		/// </summary>
		void InitializeDestinationList(ComboBox cb, String selectedDest, StringCollection list)
		{
			cb.DataSource = list;

			if (list.Contains(selectedDest))
			{
				Int32 index = list.IndexOf(selectedDest);
				cb.SelectedIndex = index;
			}
		}

		/// <summary>
		/// Re-reads every connection control into props with explicit casts: decimals from the
		/// spinners become Int32 or Int64, and FlowToDisk is stored as its Int32 value. It then
		/// flags both destinations as changed. Runs from the constructor, connect and disconnect,
		/// so props reflects the controls at each of those points.
		/// </summary>
		public void fillFactoryProperties()
		{
			setProperty("ClientID", tb_ClientID.Text);
			setProperty("ClientTransactionBufferSize", (Int64)nud_ClientTransactionBufferSize.Value);
			setProperty("ConnectID", tb_ConnectID.Text);
			setProperty("ConnectionURLs", tb_ConnectionURLs.Text);
			setProperty("DefaultPassword", tb_DefaultPassword.Text);
			setProperty("DefaultTxnBatchSize", ((Int32)nud_DefaultTxnBatchSize.Value));
			setProperty("DefaultUser", tb_DefaultUser.Text);
			setProperty("DurableMessageOrder", (Boolean)cb_DurableMessageOrder.Checked);
			setProperty("FaultTolerant", (Boolean)cb_FaultTolerant.Checked);
			setProperty("FaultTolerantReconnectTimeout", ((Int32)nud_FaultTolerantReconnectTimeout.Value));

			FlowToDisk ftd = (FlowToDisk)cmb_FlowToDisk.SelectedItem;
			setProperty("FlowToDisk", (Int32)ftd);

			setProperty("InitialConnectTimeout", ((Int32)nud_InitialConnectTimeout.Value));
			setProperty("LoadBalancing", (Boolean)cb_LoadBalancing.Checked);
			setProperty("MonitorInterval", ((Int32)nud_MonitorInterval.Value));
			setProperty("PersistentDelivery", (Boolean)cb_PersistentDelivery.Checked);
			setProperty("PingInterval", ((Int64)nud_PingInterval.Value));
			setProperty("PrefetchCount", ((Int32)nud_PrefetchCount.Value));
			setProperty("PrefetchThreshold", ((Int32)nud_PrefetchThreshold.Value));
			setProperty("SelectorAtBroker", (Boolean)cb_SelectorAtBroker.Checked);
			setProperty("Sequential", (Boolean)cb_Sequential.Checked);
			setProperty("Sequential", (Boolean)cb_Sequential.Checked);
			setProperty("Queue", (Boolean)cb_Queue.Checked);
			setProperty("ListenQueue", (Boolean)cb_ListenQueue.Checked);
			setProperty("ListenDestChanged", true);
			setProperty("DestChanged", true);
		}

		private void MessageGeneratorForm_Load(object sender, System.EventArgs e)
		{

		}

		private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Shows the dialog modally over this form. Only an OK result changes anything. Setting
		/// tb.Text then raises TextChanged, and ValueChanged stores the name again under the
		/// textbox's binding field: for tb_FileName, props gets both "FileName" and
		/// "DefaultFileName".
		/// </summary>
		private void getFileReference(TextBox tb, FileDialog fd, String propName)
		{

			DialogResult result = fd.ShowDialog(this);

			if (result == DialogResult.OK)
			{
				string tempName = fd.FileName;
				// send the new property into the properties HashTable
				setProperty(propName, tempName);

				tb.Text = tempName;
			}
		}

		/**
		 * Preconditions:
		 *  property changed in the settings object
		 *  matching text box values have been populated 
		 *  into the property hash table
		 */
		public void setProperty(string key, Object valueObj)
		{
			// Hashtable.Add throws for an existing key, so an existing key is overwritten through
			// the indexer and only a new key is added.
			if (props.ContainsKey(key))
			{
				props[key] = valueObj;
				return;
			}
			props.Add(key, valueObj);
		}

		private void sendMessage()
		{
			// Connection state is read from the status label's text, which connect and disconnect
			// keep in step.
			if (tssl_connectStatus.Text == "Disconnected")
			{
				tssl_StatusMessage.Text = "Please Connect Prior To Sending";
				return;
			}

			// Fills msgBuffer as a side effect. A null result means no file could be opened.
			MessageRoot sendMr = createMessageRoot(msgBuffer);
			if (sendMr != null)
			{
				// send it
				jmsAccess.sendMessage(sendMr, msgBuffer);
				// The sent counter rises only when jmsAccess.sendMessage returns without throwing.
				setMessageSentStatus();
			}
			else
			{
				WriteTraceMessage("Error Sending Message", "invalid File", Color.Red);
			}
		}

		/// <summary>
		/// Builds the MessageRoot and serializes it into the cleared msgBuffer. The key is the
		/// source name plus "-" plus DateTime.Now.Ticks. Example: key text " abc " with ticks 1000
		/// gives "abc-1000" in text mode, and file msg.txt gives "msg.txt-1000".
		/// </summary>
		MessageRoot createMessageRoot(StringBuilder msgBuffer)
		{
			// Clear and init the message buffer
			msgBuffer.Remove(0, msgBuffer.Length);
			tssl_StatusMessage.Text = "Sending ...";


			MessageRoot mr;
			long ticks = DateTime.Now.Ticks;

			if (rb_Text.Checked)
			{
				mr = new MessageRoot(tb_Key.Text.Trim() + "-" + ticks, tb_Message.Text);
			}
			else
			{
				// see if the file name has changed manually
				if (!ofd_GetMessageFile.FileName.Equals(tb_FileName.Text) ||
					ofd_GetMessageFile.FileName.Equals(ofd_GetMessageFile.SafeFileName))
				{
					getFileReference(tb_FileName, ofd_GetMessageFile, "FileName");
				}
				// create the message root
				mr = getMessageRootFromFile(ticks);
			}
			if (mr != null)
			{
				// Serializing through a StringWriter declares the encoding as utf-16, so the next
				// step rewrites it. Replace changes every "utf-16" in the buffer, including any in
				// the message body.
				xmlSer.Serialize(sr, mr);
				sr.Flush();
				msgBuffer.Replace("utf-16", "utf-8");	// save time by allowing reuse of the StringBuilder
			}

			return mr;
		}

		/// <summary>
		/// Opens the file chosen in the dialog. If opening fails, the user is prompted once for
		/// another file and the open is retried with a key rebuilt from the new name. A second
		/// failure leaves str null, and the method returns null.
		/// </summary>
		MessageRoot getMessageRootFromFile(long ticks)
		{
			MessageRoot mr = null;

			String key = ofd_GetMessageFile.SafeFileName + "-" + ticks;
			String contents = "File empty or does not exist";
			Stream str = null;

			// get the file data, allow for a changed file name
			try
			{
				str = ofd_GetMessageFile.OpenFile();
			}
			catch
			{
				getFileReference(tb_FileName, ofd_GetMessageFile, "FileName");
				key = ofd_GetMessageFile.SafeFileName + "-" + ticks;
				// try again
				try
				{
					str = ofd_GetMessageFile.OpenFile();
				}
				catch
				{
				}
			}

			if (str != null)
			{
				StreamReader sr = new StreamReader(str);
				contents = sr.ReadToEnd();

				// Every apostrophe in the file becomes a double quote, both in attribute quoting
				// (a='1' becomes a="1") and in ordinary text.
				contents = contents.Replace('\'', '"');

				mr = new MessageRoot(key, contents);
			}
			// an exception will leave this null, for now
			return mr;
		}

		/// <summary>
		/// Releases the JMS resources, re-reads the controls into props and unlocks the
		/// listen-destination controls that connect locked. Only btn_Connect has its caption reset,
		/// so Exit or the state handlers leave other buttons' text alone.
		/// </summary>
		void disconnect(Button btn)
		{
			tssl_StatusMessage.Text = "";
			jmsAccess.cleanUp();
			fillFactoryProperties();
			tssl_connectStatus.Text = "Disconnected";
			cmb_ListenDestinations.Enabled = true;
			cb_ListenQueue.Enabled = true;

			tssl_connectStatus.ForeColor = System.Drawing.Color.DarkRed;

			if (btn.Equals(btn_Connect))
				btn.Text = "Connect";
		}
		void connect(Button btn)
		{
			tssl_StatusMessage.Text = "";
			// Cleaning up first means a reconnect always starts from no connection. The label is
			// set to Disconnected before the attempt, so a failure leaves it that way.
			jmsAccess.cleanUp();
			fillFactoryProperties();
			tssl_connectStatus.Text = "Disconnected";
			tssl_connectStatus.ForeColor = System.Drawing.Color.DarkRed;

			// application logic start here
			try
			{
				jmsAccess.connect();
				tssl_connectStatus.Text = "Connected";
				tssl_connectStatus.ForeColor = System.Drawing.Color.DarkBlue;

				if (btn.Equals(btn_Connect))
					btn.Text = "Disconnect";
				// The listen destination and its queue flag are locked while connected and
				// unlocked again by disconnect.
				cmb_ListenDestinations.Enabled = false;
				cb_ListenQueue.Enabled = false;

			}
			catch (Exception ex)
			{
				// Called on the UI thread, so RaiseTraceException goes straight to
				// OnTraceException and ends in ProcessException.
				this.RaiseTraceException(jmsAccess, new TraceExceptionEventArgs("connect(...)", ex));
			}
		}

		/// <summary>
		/// Shared by the combos' SelectedIndexChanged and Leave events, and by Enter through
		/// keyEvent. In props, FlowToDisk and AckMode are stored as enum values here, while
		/// fillFactoryProperties stores FlowToDisk as Int32. Settings keep the enum name as a
		/// string and are saved only when it differs and Init is off.
		/// </summary>
		void SelectedIndexChanged(object sender, EventArgs e)
		{
			// well if it was not handled yet, I will handle it
			if (sender == cmb_FlowToDisk)
			{
				FlowToDisk ftd = (FlowToDisk)cmb_FlowToDisk.SelectedItem;

				setProperty("FlowToDisk", ftd);
				String strVal = Enum.GetName(typeof(FlowToDisk), ftd);
				if (!Properties.Settings.Default["FlowToDisk"].Equals(strVal) &&
					 !(Properties.Settings.Default.Init))
				{
					Properties.Settings.Default["FlowToDisk"] = strVal;
					Properties.Settings.Default.Save();
				}
			}
			else if (sender == cmb_AckMode)
			{
				JMSAckMode ackMode = (JMSAckMode)cmb_AckMode.SelectedItem;
				String strVal = Enum.GetName(typeof(JMSAckMode), ackMode);
				setProperty("AckMode", ackMode);
				if (!Properties.Settings.Default["AckMode"].Equals(strVal) &&
					!(Properties.Settings.Default.Init))
				{
					Properties.Settings.Default["AckMode"] = strVal;
					Properties.Settings.Default.Save();
				}
			}
			else if (sender == cmb_Destinations)
			{
				processDestinationChange(cmb_Destinations, Properties.Settings.Default.SelectedDest, "SelectedDest", "DestChanged", Properties.Settings.Default.Destinations);
			}
			else if (sender == cmb_ListenDestinations)
			{
				processDestinationChange(cmb_ListenDestinations, Properties.Settings.Default.SelectedListenDest, "SelectedListenDest", "ListenDestChanged", Properties.Settings.Default.ListenDestinations);
			}
		}

		/// <summary>
		/// Takes the selected item, or the typed text when nothing is selected. Example: typing
		/// "Q.NEW" and pressing Enter stores it in props, marks the destination changed, writes it
		/// to settings, appends it to the list, rebinds and selects it. Init doubles as a dirty
		/// flag that triggers one Save. Because Init is true during the rebind, the nested
		/// SelectedIndexChanged this raises skips saving.
		/// </summary>
		void processDestinationChange(ComboBox cb, String oldSelection, String selectionName, String selectionChangedName, StringCollection list)
		{
			String destName = (String)cb.SelectedItem;
			if (destName == null) destName = cb.Text;
			setProperty(selectionName, (String)destName);
			setProperty(selectionChangedName, true);
			if (!Properties.Settings.Default.Init)
			{
				if (!oldSelection.Equals(destName))
				{
					Properties.Settings.Default.Init = true;
					Properties.Settings.Default[selectionName] = destName;
				}
				if (!(list.Contains(destName)))
				{
					list.Add(destName);
					Properties.Settings.Default.Init = true;
					Int32 index = list.IndexOf(destName);

					// Setting DataSource to null first makes the combo pick up the item just added
					// to the same collection instance.
					cb.DataSource = null;
					cb.DataSource = list;
					cb.SelectedIndex = index;
				}

				if (Properties.Settings.Default.Init)
				{
					Properties.Settings.Default.Init = false;
					Properties.Settings.Default.Save();
				}
			}
		}

		/// <summary>
		/// Handles spinner, checkbox and textbox changes by finding the binding for the changed
		/// property and passing the new value to updateSettings. For the queue checkbox it also
		/// marks the destination changed, so the Queue flag and DestChanged move together.
		/// </summary>
		void ValueChanged(object sender, EventArgs e)
		{
			if (sender is NumericUpDown)
			{
				NumericUpDown nud = (NumericUpDown)sender;
				Binding bind = nud.DataBindings["Value"];
				object val = nud.Value;
				if (bind != null && !((Decimal)val).Equals(-1d))
				{
					updateSettings(bind, val);
				}
			}
			else if (sender is CheckBox)
			{
				CheckBox cb = (CheckBox)sender;
				Binding bind = cb.DataBindings["Checked"];
				object val = cb.Checked;
				if (bind != null)
				{
					updateSettings(bind, val);
				}

				if (cb == cb_Queue)
				{
					setProperty("DestChanged", true);
					setProperty("Queue", cb_Queue.Checked);
				}
				if (cb == cb_ListenQueue)
				{
					setProperty("ListenDestChanged", true);
					setProperty("ListenQueue", cb_ListenQueue.Checked);
				}
			}
			else if (sender is TextBox)
			{
				TextBox tb = (TextBox)sender;
				Binding bind = tb.DataBindings["Text"];
				object val = tb.Text;
				if (bind != null)
				{
					updateSettings(bind, val);
				}
			}
		}

		/// <summary>
		/// Acts only on bindings to Properties.Settings. The binding field name becomes the props
		/// key. Example: nud_PingInterval is bound to "PingInterval", so props["PingInterval"] gets
		/// the spinner's decimal, whereas fillFactoryProperties stores it as Int64. Settings are
		/// written and saved only when the value differs.
		/// </summary>
		private void updateSettings(Binding binding, object val)
		{
			object ds = binding.DataSource;
			// check to see if the value being bound is one of the properties, if so, 
			// it needs to be saved in the hash table as well
			if (ds is Properties.Settings)
			{
				String fieldName = binding.BindingMemberInfo.BindingField;
				setProperty(fieldName, val);
				if (!((Properties.Settings)ds)[fieldName].Equals(val))
				{
					((Properties.Settings)ds)[fieldName] = val;
					((Properties.Settings)ds).Save();
				}
			}
		}
		/// <summary>
		/// Treats a newline key character in a combo as committing the typed destination, the same
		/// as Enter in keyEvent.
		/// </summary>
		private void test_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// check to see if it is a combo box
			if (sender is ComboBox)
			{
				if (e.KeyChar.Equals('\n'))
				{
					SelectedIndexChanged(sender, e);
				}
			}
			return;
		}

		/// <summary>
		/// Shared click handler for every button. It dispatches on caption before identity, so
		/// btn_Connect is routed by its current "Connect" or "Disconnect" label. Both file-picker
		/// buttons share the ". . ." caption and are then told apart by reference.
		/// </summary>
		private void btn_Click(object sender, System.EventArgs e)
		{
			if (sender is Button)
			{
				Button btn = (Button)sender;
				// which one ?
				if (btn.Text == "Connect")
				{
					connect(btn);
				}
				else if (btn.Text == "Disconnect")
				{
					disconnect(btn);
				}
				else if (btn == btn_Submit)
				{
					sendMessage();
				}
				else if (btn == btn_SetDefaults)
				{
					jmsAccess.loadFactoryDefaults();
				}
				else if (btn.Text == ". . .")
				{
					if (btn == btn_fileOpen)
					{
						getFileReference(tb_FileName, ofd_GetMessageFile, "FileName");
					}
					else if (btn == btn_TraceFileOpen)
					{
						// The old name is kept so the log is reopened only when the picked file
						// differs. validateLogFile gets an empty folder, so a relative name
						// resolves against the current directory.
						String oldFileName = tb_TraceResponseFile.Text;
						sfd_TraceResponseFile.FileName = tb_TraceResponseFile.Text;
						getFileReference(tb_TraceResponseFile, sfd_TraceResponseFile, "TraceResponseFile");
						if (!sfd_TraceResponseFile.FileName.Equals(oldFileName))
						{
							this.logFile = validateLogFile("", tb_TraceResponseFile.Text);
						}
					}
				}
				else if (btn == btn_ClearStatus)
				{
					rtb_Status.Clear();
				}
				else if (btn.Text == "Exit")
				{
					// Disconnect runs before Close so the JMS resources are cleaned up while the
					// form still exists.
					this.disconnect(btn);
					Close();
					Application.Exit();
				}
			}
		}
		private void setMessageSentStatus()
		{
			tssl_StatusMessage.Text = "Sent Message ...";
			// The counter is kept only in the label text, which the designer starts at "0". Each
			// call parses it, adds one and writes it back.
			int cntr = int.Parse(tssl_cntr.Text);
			cntr++;
			tssl_cntr.Text = cntr.ToString();
			statusStrip1.ResumeLayout(false);
			statusStrip1.PerformLayout();
		}

		/// <summary>
		/// KeyDown for both destination combos. Enter commits typed text through the same path as a
		/// selection change.
		/// </summary>
		private void keyEvent(object sender, KeyEventArgs e)
		{
			if (sender is ComboBox)
			{
				// if the enter key was pressed, process the selection
				if (e.KeyCode == Keys.Return)
				{
					SelectedIndexChanged(sender, e);
				}
			}
		}

		private void rb_CheckChanged(object sender, EventArgs e)
		{
			selectMessageSource();
		}

		/// <summary>
		/// Enables only the inputs of the chosen source and records both radio states in props. It
		/// runs in the constructor and on each radio CheckedChanged, which fires for both radios
		/// when the choice switches.
		/// </summary>
		private void selectMessageSource()
		{
			tb_FileName.Enabled = rb_File.Checked;
			btn_fileOpen.Enabled = rb_File.Checked;
			tb_Key.Enabled = rb_Text.Checked;
			tb_Message.Enabled = rb_Text.Checked;
			setProperty("TextChecked", rb_Text.Checked);
			setProperty("FileChecked", rb_File.Checked);
		}

		private void AddFormated(String valueIn, Color color)
		{
			// Colors are matched to RtfColor by name, so a color whose name is not an RtfColor
			// member makes Enum.Parse throw. A system background colour such as Window is replaced
			// with White for that reason.
			String colorCode = color.Name;
			String backGroundColorCode = this.rtb_Status.BackColor.Name;

			if (rtb_Status.BackColor.IsSystemColor)
				backGroundColorCode = "White";

			RtfColor rColor = (RtfColor)Enum.Parse(typeof(RtfColor), colorCode, true);
			RtfColor rBackColor = (RtfColor)Enum.Parse(typeof(RtfColor), backGroundColorCode, true);
			this.rtb_Status.AppendTextAsRtf(valueIn, this.rtb_Status.Font, rColor, rBackColor);

			if (cb_StatusBullets.Checked)
			{
				int Start = rtb_Status.Text.Length;
				int Length = rtb_Status.Text.Length;
				// Selecting from the end of the text puts the bullet setting at the insertion
				// point. Select(0, 0) afterwards moves the caret back to the start.
				rtb_Status.Select(Start, Length);
				rtb_Status.SelectionBullet = true;
			}
			rtb_Status.Select(0, 0);
			trimLog();
		}

		/// <summary>
		/// Keeps the status pane at or under MaxLogSize thousands of characters by cutting from the
		/// front, and only while on-screen tracing is enabled. Example: a MaxLogSize of 2 gives a
		/// limit of 2048, so a pane of 2500 characters loses its first 452. Cut also places the
		/// removed text on the clipboard.
		/// </summary>
		protected void trimLog()
		{
			try
			{
				if (cb_TraceResponseMessages.Checked)
				{
					Int32 maxLogSize = Convert.ToInt32(this.nud_MaxLogSize.Value) * 1024; // convert K to bytes
					int textLength = rtb_Status.TextLength;
					if (textLength > maxLogSize)
					{
						int overflow = textLength - maxLogSize;
						rtb_Status.Select(0, overflow);
						rtb_Status.Cut();
					}
				}
			}
			catch (Exception ex)
			{
				this.ProcessException("trimLog()", ex);
			}
		}

		private void ProcessException(string prefix, Exception ex)
		{
			// Writes three red trace lines: the exception's type name, its message and its stack
			// trace.
			this.WriteTraceMessage(prefix, "Exception:" + ex.GetType().Name, Color.Red);
			this.WriteTraceMessage(prefix, "Exception:" + ex.Message, Color.Red);
			this.WriteTraceMessage(prefix, "Exception:" + ex.StackTrace, Color.Red);
		}

		private void WriteTraceMessage(string prefix, String data, Color color)
		{
			// Timestamps the line once, then writes it to the file and to the pane, each only when
			// its checkbox is ticked. The pane copy is wrapped in blank lines.
			String message = Utilities.TimeStampString(prefix, String.Format("{0}\r\n", data));
			if (cb_TraceResponseMessagesToFile.Checked)
			{
				Utilities.WriteToFile(this.logFile, message);
			}

			if (cb_TraceResponseMessages.Checked)
			{
				message = String.Format("\r\n{0}\r\n", message);
				AddFormated(message, color);
			}
		}

		/// <summary>
		/// Once again we are in another thread, do not call UI explicitly
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void ProcessJMSException(Object sender, JMSExceptionEventArgs e)
		{
			// Reached through RaiseJMSException, which marshals to the UI thread before the event
			// fires. The exception is traced, then the UI is reset as disconnected.
			this.ProcessException("JMSExceptionEventHandler(...)", e.JMSException);

			// no need to retry the connect as the connection is 
			// gone and we need to reconnect all entities on the context
			this.disconnect(btn_Connect);
		}

		/// <summary>
		/// Once again we are in another thread, do not call UI explicitly
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void ProcessJMSConnectionState(Object sender, JMSConnectionStateEventArgs e)
		{
			Color color = Color.Blue;
			// Blue by default and green while connecting. Disconnected and DisConnecting turn red
			// and also run disconnect, which cleans up jmsAccess and unlocks the listen controls.
			color = (e.State == JmsConnectionStates.Connecting) ? Color.Green : color;

			if ((e.State == JmsConnectionStates.Disconnected) || (e.State == JmsConnectionStates.DisConnecting))
			{
				color = Color.Red;
				this.disconnect(btn_Connect);
			}

			this.WriteTraceMessage("ConnectionStateHandler(...)", "ConnectionState changed : " + e.getStateName(), color);
		}

		/// <summary>
		/// Once again we are in another thread, do not call UI explicitly
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void ProcessJMSMessage(Object sender, JMSMessageEventArgs e)
		{
			Color color = Color.Navy;

			// Renders the received message as XML-like text: merged JMS header and user properties
			// first, then a body section chosen by message type. XMLMessage is tested before
			// TextMessage, so a message matching both is shown as XmlMessage. Other types get a
			// header only. Null header values give an empty Value element.
			StringBuilder message = new StringBuilder();

			message.Append("\r\n<Message>");

			try
			{
				// first get the header
				Dictionary<String, Object> headerProps = JMSAccess.GetJMSHeaderProps(e.Message);

				headerProps = JMSAccess.GetUserProps(e.Message, headerProps);

				message.Append("\r\n\t<MessageHeader>");
				foreach (String name in headerProps.Keys)
				{
					message.Append("\r\n\t\t<Key>");
					message.Append(name);
					message.Append("</Key>");
					message.Append("<Value>");

					Object headerObj = headerProps[name];
					if (headerObj != null)
					{
						// Destination values are printed as QUEUE: or TOPIC: followed by the
						// destination's name, not through ToString.
						if (headerObj is Welrano.Jms.Queue)
						{
							message.Append("QUEUE:");
							message.Append(((Welrano.Jms.Queue)headerObj).getQueueName());
						}
						else if (headerObj is Topic)
						{
							message.Append("TOPIC:");
							message.Append(((Topic)headerObj).getTopicName());
						}
						else
						{
							message.Append(headerProps[name]);
						}
					}

					message.Append("</Value>");
				}
				message.Append("\r\n\t</MessageHeader>");

				// if the message is an byte or text XML bassed message, stick it directly into the message
				if (e.Message is XMLMessage)
				{
					message.Append("\r\n\t<XmlMessage>");
					message.Append("\r\n\t\t<![CDATA[");
					message.Append(((XMLMessage)e.Message).getText());
					message.Append("]]>");
					message.Append("\r\n\t</XmlMessage>");
				}
				else if (e.Message is TextMessage)
				{
					message.Append("\r\n\t<TextMessage>");
					message.Append("\r\n\t\t<![CDATA[");
					message.Append(((TextMessage)e.Message).getText());
					message.Append("]]>");
					message.Append("\r\n\t</TextMessage>");
				}
				// else if it is a multipart message, we have to loop thru the parts
				else if (e.Message is MultipartMessage)
				{
					MultipartMessage mm = (MultipartMessage)e.Message;
					Int32 pCount = mm.getPartCount();
					message.Append("\r\n\t<Multipart>");

					// Each part contributes its header fields, then its content in CDATA, tagged
					// with the part index and content id.
					for (int i = 0; i < pCount; i++)
					{
						Welrano.Jms.Ext.Part p = mm.getPart(i);
						Welrano.Jms.Ext.Header h = p.getHeader();
						String contentId = h.getContentId();
						message.Append("\r\n\t\t<Header>");

						IEnumerator names = h.getHeaderFieldNames();

						while (names.MoveNext())
						{
							String key = names.Current.ToString();
							message.Append("\r\n\t\t\t<Name>");
							message.Append(key);
							message.Append("</Name>");
							message.Append("<Value>");
							message.Append(h.getHeaderField(key, ""));
							message.Append("</Value>");
						}
						message.Append("\r\n\t\t</Header>");
						String content = (String)p.getContent().ToString();

						message.Append("\r\n\t\t<part id='" + i + "' contentId='" + contentId + "'>");
						message.Append("<![CDATA[");
						message.Append(content);
						message.Append("]]>");
						message.Append("\r\n\t\t</part>");
					}
					message.Append("\r\n\t</Multipart>");
				}
			}
			catch (Exception ex)
			{
				// After a failure midway, the partial text is still closed with </Message> and
				// traced below, so the pane shows what was read before the exception.
				ProcessException("ProcessJMSMessage(..)", ex);
			}
			message.Append("\r\n</Message>");
			this.WriteTraceMessage("ProcessJMSMessage(...)", "JMSMessage recieved : " + message, color);
		}

		/// <summary>
		/// the JMS Exception event
		/// </summary>
		public event EventHandler<JMSExceptionEventArgs> JMSException;

		protected virtual void OnJMSException(Object sender, JMSExceptionEventArgs e)
		{
			// Checking for subscribers avoids invoking a null delegate. The constructor subscribes
			// each event, so in practice a handler is present.
			if (JMSException != null) JMSException(sender, e);
		}

		/// <summary>
		/// the JMS Connection State event
		/// </summary>
		public event EventHandler<JMSConnectionStateEventArgs> JMSConnectionState;

		protected virtual void OnJMSConnectionState(Object sender, JMSConnectionStateEventArgs e)
		{
			if (JMSConnectionState != null) JMSConnectionState(sender, e);
		}

		/// <summary>
		/// the JMS Message event
		/// </summary>
		public event EventHandler<JMSMessageEventArgs> JMSMessage;

		protected virtual void OnJMSMessage(Object sender, JMSMessageEventArgs e)
		{
			if (JMSMessage != null) JMSMessage(sender, e);
		}

		/// <summary>
		/// thread safe method for the raise of the JMS Message event
		/// </summary>
		public void RaiseJMSMessage(Object sender, JMSMessageEventArgs e)
		{
			// From a worker thread, BeginInvoke queues a call to this same method on the UI thread
			// and returns without waiting. The re-entered call then sees InvokeRequired false and
			// fires the event. The same pattern applies to each Raise* method below.
			if (this.InvokeRequired)
			{
				RaiseJMSMessageDel deleg = new RaiseJMSMessageDel(this.RaiseJMSMessage);
				this.BeginInvoke(deleg, new object[] { sender, e });
			}
			else
			{
				this.OnJMSMessage(sender, e);
			}
		}

		/// <summary>
		/// thread safe method for the raise of the JMS Exception event
		/// </summary>
		public void RaiseJMSException(Object sender, JMSExceptionEventArgs e)
		{
			if (this.InvokeRequired)
			{
				RaiseJMSExceptionDel deleg = new RaiseJMSExceptionDel(this.RaiseJMSException);
				this.BeginInvoke(deleg, new object[] { sender, e });
			}
			else
			{
				this.OnJMSException(sender, e);
			}
		}

		/// <summary>
		/// thread safe method for the raise of the JMS Connection State event
		/// </summary>
		public void RaiseJMSConnectionState(Object sender, JMSConnectionStateEventArgs e)
		{
			if (this.InvokeRequired)
			{
				RaiseJMSConnectionStateDel deleg = new RaiseJMSConnectionStateDel(this.RaiseJMSConnectionState);
				this.BeginInvoke(deleg, new object[] { sender, e });
			}
			else
			{
				this.OnJMSConnectionState(sender, e);
			}
		}

		public void ProcessWriteTrace(object sender, WriteTraceEventArgs e)
		{
			// Adapts the event arguments to WriteTraceMessage, so traces from JMSAccess follow the
			// same file and pane rules as the form's own.
			this.WriteTraceMessage(e.Prefix, e.Data, e.Color);
		}

		public void ProcessTraceException(object sender, TraceExceptionEventArgs e)
		{
			this.ProcessException(e.Prefix, e.Exception);
		}

		public void RaiseWriteTrace(Object sender, WriteTraceEventArgs e)
		{
			// Same UI-thread marshalling as RaiseJMSMessage, for plain trace lines.
			if (this.InvokeRequired)
			{
				RaiseWriteTraceDel deleg = new RaiseWriteTraceDel(this.RaiseWriteTrace);
				this.BeginInvoke(deleg, new object[] { sender, e });
			}
			else
			{
				this.OnWriteTrace(sender, e);
			}
		}

		public void RaiseTraceException(Object sender, TraceExceptionEventArgs e)
		{
			// Same UI-thread marshalling, for exceptions. connect calls it directly on the UI
			// thread.
			if (this.InvokeRequired)
			{
				RaiseTraceExceptionDel deleg = new RaiseTraceExceptionDel(this.RaiseTraceException);
				this.BeginInvoke(deleg, new object[] { sender, e });
			}
			else
			{
				this.OnTraceException(sender, e);
			}
		}

		/// <summary>
		/// The WriteTrace event
		/// </summary>
		public event EventHandler<WriteTraceEventArgs> WriteTrace;

		protected virtual void OnWriteTrace(Object sender, WriteTraceEventArgs e)
		{
			if (WriteTrace != null) WriteTrace(sender, e);
		}

		/// <summary>
		/// The TraceException event
		/// </summary>
		public event EventHandler<TraceExceptionEventArgs> TraceException;

		protected virtual void OnTraceException(Object sender, TraceExceptionEventArgs e)
		{
			if (TraceException != null) TraceException(sender, e);
		}

		#region Windows Form Designer generated code

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.StatusStrip statusStrip1;
		private System.Windows.Forms.ToolStripStatusLabel tssl_connectStatus;
		private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel2;
		private System.Windows.Forms.ToolStripStatusLabel tssl_cntr;
		private System.Windows.Forms.Panel p_Message;
		private System.Windows.Forms.Panel p_Connection;
		private System.Windows.Forms.TabControl tc_ConnectOptons;
		private System.Windows.Forms.TabPage tp_FactoryOptions;
		private System.Windows.Forms.TextBox tb_Message;
		private System.Windows.Forms.TextBox tb_Key;
		private System.Windows.Forms.Button btn_Submit;
		private System.Windows.Forms.Label lbl_key;
		private System.Windows.Forms.Button btn_Exit;
		private System.Windows.Forms.TabPage tp_Server;
		private System.Windows.Forms.Label lbl_ConnectionURLs;
		private System.Windows.Forms.TextBox tb_ConnectionURLs;
		private System.Windows.Forms.Label lbl_DefaultUser;
		private System.Windows.Forms.TextBox tb_DefaultUser;
		private System.Windows.Forms.Label lbl_Password;
		private System.Windows.Forms.TextBox tb_DefaultPassword;
		private System.Windows.Forms.CheckBox cb_FaultTolerant;
		private System.Windows.Forms.Label lbl_ClientID;
		private System.Windows.Forms.TextBox tb_ClientID;
		private System.Windows.Forms.Label lbl_ConnectID;
		private System.Windows.Forms.TextBox tb_ConnectID;
		private System.Windows.Forms.NumericUpDown nud_ClientTransactionBufferSize;
		private System.Windows.Forms.Label lbl_ClientTranBuffSize;
		private System.Windows.Forms.NumericUpDown nud_DefaultTxnBatchSize;
		private System.Windows.Forms.Label lbl_DefaultTxnBatchSize;
		private System.Windows.Forms.CheckBox cb_DurableMessageOrder;
		private System.Windows.Forms.NumericUpDown nud_FaultTolerantReconnectTimeout;
		private System.Windows.Forms.Label lbl_FaultTolerantReconnectTimeout;
		private System.Windows.Forms.NumericUpDown nud_InitialConnectTimeout;
		private System.Windows.Forms.Label lbl_InitialConnectTimeout;
		private System.Windows.Forms.CheckBox cb_LoadBalancing;
		private System.Windows.Forms.NumericUpDown nud_MonitorInterval;
		private System.Windows.Forms.Label lbl_MonitorInterval;
		private System.Windows.Forms.ComboBox cmb_FlowToDisk;
		private System.Windows.Forms.Label lbl_FlowToDisk;
		private System.Windows.Forms.CheckBox cb_PersistentDelivery;
		private System.Windows.Forms.NumericUpDown nud_PingInterval;
		private System.Windows.Forms.Label lbl_PingInterval;
		private System.Windows.Forms.NumericUpDown nud_PrefetchCount;
		private System.Windows.Forms.Label lbl_PrefetchCount;
		private System.Windows.Forms.CheckBox cb_Sequential;
		private System.Windows.Forms.CheckBox cb_SelectorAtBroker;
		private System.Windows.Forms.NumericUpDown nud_PrefetchThreshold;
		private System.Windows.Forms.Label lbl_PrefetchThreshold;
		private System.Windows.Forms.Button btn_SetDefaults;
		private System.Windows.Forms.ComboBox cmb_AckMode;
		private System.Windows.Forms.Label lbl_AckMode;
		private System.Windows.Forms.CheckBox cb_Transacted;
		private System.Windows.Forms.ComboBox cmb_Destinations;
		private System.Windows.Forms.Label lbl_SendDestination;
		private System.Windows.Forms.CheckBox cb_Queue;
		private System.Windows.Forms.ToolStripStatusLabel tssl_StatusMessage;
		private System.Windows.Forms.Button btn_Connect;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.OpenFileDialog ofd_GetMessageFile;
		private System.Windows.Forms.Button btn_fileOpen;
		private System.Windows.Forms.Label lbl_text;
		private System.Windows.Forms.Label lbl_file;
		private System.Windows.Forms.TextBox tb_FileName;
		private System.Windows.Forms.GroupBox gb_MessageChoice;
		private System.Windows.Forms.RadioButton rb_File;
		private System.Windows.Forms.RadioButton rb_Text;
		private System.Windows.Forms.PictureBox pictureBox2;
		private System.Windows.Forms.TabPage tp_SendMessage;
		private System.Windows.Forms.GroupBox gb_Options;
		private Khendys.Controls.ExRichTextBox rtb_Status;
		private System.Windows.Forms.Label lbl_Status;
		private System.Windows.Forms.CheckBox cb_TraceResponseMessages;
		private System.Windows.Forms.Label lbl_MaxLogSize;
		private System.Windows.Forms.NumericUpDown nud_MaxLogSize;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.CheckBox cb_TraceResponseMessagesToFile;
		private System.Windows.Forms.Button btn_TraceFileOpen;
		private System.Windows.Forms.Label lbl_TraceResponseFile;
		private System.Windows.Forms.TextBox tb_TraceResponseFile;
		private System.Windows.Forms.SaveFileDialog sfd_TraceResponseFile;
		private System.Windows.Forms.ComboBox cmb_ListenDestinations;
		private System.Windows.Forms.CheckBox cb_ListenQueue;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btn_ClearStatus;
		private System.Windows.Forms.CheckBox cb_StatusBullets;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the three tabs and the button strip. Most option controls are bound to
		/// Properties.Settings.Default with OnPropertyChanged updates and are also seeded directly
		/// from the same settings. Each initial value is assigned before the control's change
		/// handler is attached, so loading does not run ValueChanged. Buttons share btn_Click, and
		/// the destination combos send SelectedIndexChanged, Leave and KeyDown to the selection
		/// handlers.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MessageGeneratorForm));
			this.statusStrip1 = new System.Windows.Forms.StatusStrip();
			this.tssl_connectStatus = new System.Windows.Forms.ToolStripStatusLabel();
			this.toolStripStatusLabel2 = new System.Windows.Forms.ToolStripStatusLabel();
			this.tssl_cntr = new System.Windows.Forms.ToolStripStatusLabel();
			this.tssl_StatusMessage = new System.Windows.Forms.ToolStripStatusLabel();
			this.p_Message = new System.Windows.Forms.Panel();
			this.btn_Exit = new System.Windows.Forms.Button();
			this.btn_Submit = new System.Windows.Forms.Button();
			this.btn_Connect = new System.Windows.Forms.Button();
			this.pictureBox2 = new System.Windows.Forms.PictureBox();
			this.gb_MessageChoice = new System.Windows.Forms.GroupBox();
			this.btn_ClearStatus = new System.Windows.Forms.Button();
			this.tb_Key = new System.Windows.Forms.TextBox();
			this.tb_FileName = new System.Windows.Forms.TextBox();
			this.lbl_Status = new System.Windows.Forms.Label();
			this.rtb_Status = new Khendys.Controls.ExRichTextBox();
			this.btn_fileOpen = new System.Windows.Forms.Button();
			this.rb_File = new System.Windows.Forms.RadioButton();
			this.lbl_text = new System.Windows.Forms.Label();
			this.rb_Text = new System.Windows.Forms.RadioButton();
			this.lbl_file = new System.Windows.Forms.Label();
			this.tb_Message = new System.Windows.Forms.TextBox();
			this.lbl_key = new System.Windows.Forms.Label();
			this.cmb_Destinations = new System.Windows.Forms.ComboBox();
			this.lbl_SendDestination = new System.Windows.Forms.Label();
			this.btn_SetDefaults = new System.Windows.Forms.Button();
			this.p_Connection = new System.Windows.Forms.Panel();
			this.tc_ConnectOptons = new System.Windows.Forms.TabControl();
			this.tp_SendMessage = new System.Windows.Forms.TabPage();
			this.cmb_ListenDestinations = new System.Windows.Forms.ComboBox();
			this.cb_ListenQueue = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.cb_Queue = new System.Windows.Forms.CheckBox();
			this.tp_Server = new System.Windows.Forms.TabPage();
			this.gb_Options = new System.Windows.Forms.GroupBox();
			this.lbl_ClientTranBuffSize = new System.Windows.Forms.Label();
			this.cb_Sequential = new System.Windows.Forms.CheckBox();
			this.cb_FaultTolerant = new System.Windows.Forms.CheckBox();
			this.cb_SelectorAtBroker = new System.Windows.Forms.CheckBox();
			this.nud_ClientTransactionBufferSize = new System.Windows.Forms.NumericUpDown();
			this.nud_PrefetchThreshold = new System.Windows.Forms.NumericUpDown();
			this.nud_DefaultTxnBatchSize = new System.Windows.Forms.NumericUpDown();
			this.lbl_PrefetchThreshold = new System.Windows.Forms.Label();
			this.cb_DurableMessageOrder = new System.Windows.Forms.CheckBox();
			this.lbl_PrefetchCount = new System.Windows.Forms.Label();
			this.nud_FaultTolerantReconnectTimeout = new System.Windows.Forms.NumericUpDown();
			this.lbl_PingInterval = new System.Windows.Forms.Label();
			this.nud_InitialConnectTimeout = new System.Windows.Forms.NumericUpDown();
			this.lbl_FlowToDisk = new System.Windows.Forms.Label();
			this.cb_LoadBalancing = new System.Windows.Forms.CheckBox();
			this.cmb_FlowToDisk = new System.Windows.Forms.ComboBox();
			this.nud_MonitorInterval = new System.Windows.Forms.NumericUpDown();
			this.lbl_MonitorInterval = new System.Windows.Forms.Label();
			this.cb_PersistentDelivery = new System.Windows.Forms.CheckBox();
			this.lbl_InitialConnectTimeout = new System.Windows.Forms.Label();
			this.nud_PingInterval = new System.Windows.Forms.NumericUpDown();
			this.lbl_FaultTolerantReconnectTimeout = new System.Windows.Forms.Label();
			this.nud_PrefetchCount = new System.Windows.Forms.NumericUpDown();
			this.lbl_DefaultTxnBatchSize = new System.Windows.Forms.Label();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.cmb_AckMode = new System.Windows.Forms.ComboBox();
			this.lbl_AckMode = new System.Windows.Forms.Label();
			this.lbl_ConnectID = new System.Windows.Forms.Label();
			this.lbl_ClientID = new System.Windows.Forms.Label();
			this.lbl_ConnectionURLs = new System.Windows.Forms.Label();
			this.lbl_DefaultUser = new System.Windows.Forms.Label();
			this.lbl_Password = new System.Windows.Forms.Label();
			this.tb_DefaultPassword = new System.Windows.Forms.TextBox();
			this.cb_Transacted = new System.Windows.Forms.CheckBox();
			this.tb_ConnectID = new System.Windows.Forms.TextBox();
			this.tb_ClientID = new System.Windows.Forms.TextBox();
			this.tb_ConnectionURLs = new System.Windows.Forms.TextBox();
			this.tb_DefaultUser = new System.Windows.Forms.TextBox();
			this.tp_FactoryOptions = new System.Windows.Forms.TabPage();
			this.cb_StatusBullets = new System.Windows.Forms.CheckBox();
			this.btn_TraceFileOpen = new System.Windows.Forms.Button();
			this.lbl_TraceResponseFile = new System.Windows.Forms.Label();
			this.lbl_MaxLogSize = new System.Windows.Forms.Label();
			this.cb_TraceResponseMessagesToFile = new System.Windows.Forms.CheckBox();
			this.tb_TraceResponseFile = new System.Windows.Forms.TextBox();
			this.nud_MaxLogSize = new System.Windows.Forms.NumericUpDown();
			this.cb_TraceResponseMessages = new System.Windows.Forms.CheckBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.ofd_GetMessageFile = new System.Windows.Forms.OpenFileDialog();
			this.sfd_TraceResponseFile = new System.Windows.Forms.SaveFileDialog();
			this.statusStrip1.SuspendLayout();
			this.p_Message.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
			this.gb_MessageChoice.SuspendLayout();
			this.p_Connection.SuspendLayout();
			this.tc_ConnectOptons.SuspendLayout();
			this.tp_SendMessage.SuspendLayout();
			this.tp_Server.SuspendLayout();
			this.gb_Options.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nud_ClientTransactionBufferSize)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nud_PrefetchThreshold)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nud_DefaultTxnBatchSize)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nud_FaultTolerantReconnectTimeout)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nud_InitialConnectTimeout)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nud_MonitorInterval)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nud_PingInterval)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nud_PrefetchCount)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.tp_FactoryOptions.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nud_MaxLogSize)).BeginInit();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// statusStrip1
			// 
			this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.tssl_connectStatus,
				this.toolStripStatusLabel2,
				this.tssl_cntr,
				this.tssl_StatusMessage});
			this.statusStrip1.Location = new System.Drawing.Point(0, 590);
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.Size = new System.Drawing.Size(478, 22);
			this.statusStrip1.TabIndex = 0;
			this.statusStrip1.Text = "statusStrip1";
			// 
			// tssl_connectStatus
			// 
			this.tssl_connectStatus.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.tssl_connectStatus.ForeColor = System.Drawing.Color.DarkRed;
			this.tssl_connectStatus.Name = "tssl_connectStatus";
			this.tssl_connectStatus.Padding = new System.Windows.Forms.Padding(0, 0, 20, 0);
			this.tssl_connectStatus.Size = new System.Drawing.Size(91, 17);
			this.tssl_connectStatus.Text = "Disconnected";
			this.tssl_connectStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// toolStripStatusLabel2
			// 
			this.toolStripStatusLabel2.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
			this.toolStripStatusLabel2.Name = "toolStripStatusLabel2";
			this.toolStripStatusLabel2.Size = new System.Drawing.Size(87, 17);
			this.toolStripStatusLabel2.Text = "Messages Sent:";
			// 
			// tssl_cntr
			// 
			this.tssl_cntr.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.tssl_cntr.Name = "tssl_cntr";
			this.tssl_cntr.Size = new System.Drawing.Size(13, 17);
			this.tssl_cntr.Text = "0";
			this.tssl_cntr.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// tssl_StatusMessage
			// 
			this.tssl_StatusMessage.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
			this.tssl_StatusMessage.Name = "tssl_StatusMessage";
			this.tssl_StatusMessage.Size = new System.Drawing.Size(42, 17);
			this.tssl_StatusMessage.Text = "Status";
			// 
			// p_Message
			// 
			this.p_Message.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.p_Message.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.p_Message.Controls.Add(this.btn_Exit);
			this.p_Message.Controls.Add(this.btn_Submit);
			this.p_Message.Controls.Add(this.btn_Connect);
			this.p_Message.Location = new System.Drawing.Point(4, 12);
			this.p_Message.Name = "p_Message";
			this.p_Message.Size = new System.Drawing.Size(466, 37);
			this.p_Message.TabIndex = 1;
			// 
			// btn_Exit
			// 
			this.btn_Exit.Dock = System.Windows.Forms.DockStyle.Right;
			this.btn_Exit.Location = new System.Drawing.Point(403, 0);
			this.btn_Exit.Name = "btn_Exit";
			this.btn_Exit.Size = new System.Drawing.Size(63, 37);
			this.btn_Exit.TabIndex = 15;
			this.btn_Exit.Text = "Exit";
			this.btn_Exit.UseVisualStyleBackColor = true;
			this.btn_Exit.Click += new System.EventHandler(this.btn_Click);
			// 
			// btn_Submit
			// 
			this.btn_Submit.Dock = System.Windows.Forms.DockStyle.Left;
			this.btn_Submit.Location = new System.Drawing.Point(90, 0);
			this.btn_Submit.Name = "btn_Submit";
			this.btn_Submit.Size = new System.Drawing.Size(96, 37);
			this.btn_Submit.TabIndex = 14;
			this.btn_Submit.Text = "Send Message";
			this.btn_Submit.UseVisualStyleBackColor = true;
			this.btn_Submit.Click += new System.EventHandler(this.btn_Click);
			// 
			// btn_Connect
			// 
			this.btn_Connect.Dock = System.Windows.Forms.DockStyle.Left;
			this.btn_Connect.Location = new System.Drawing.Point(0, 0);
			this.btn_Connect.Name = "btn_Connect";
			this.btn_Connect.Size = new System.Drawing.Size(90, 37);
			this.btn_Connect.TabIndex = 13;
			this.btn_Connect.Text = "Connect";
			this.btn_Connect.UseVisualStyleBackColor = true;
			this.btn_Connect.Click += new System.EventHandler(this.btn_Click);
			// 
			// pictureBox2
			// 
			this.pictureBox2.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.pictureBox2.BackColor = System.Drawing.SystemColors.Control;
			this.pictureBox2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
			this.pictureBox2.Location = new System.Drawing.Point(193, 4);
			this.pictureBox2.Name = "pictureBox2";
			this.pictureBox2.Size = new System.Drawing.Size(208, 55);
			this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pictureBox2.TabIndex = 41;
			this.pictureBox2.TabStop = false;
			// 
			// gb_MessageChoice
			// 
			this.gb_MessageChoice.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.gb_MessageChoice.Controls.Add(this.btn_ClearStatus);
			this.gb_MessageChoice.Controls.Add(this.tb_Key);
			this.gb_MessageChoice.Controls.Add(this.tb_FileName);
			this.gb_MessageChoice.Controls.Add(this.lbl_Status);
			this.gb_MessageChoice.Controls.Add(this.rtb_Status);
			this.gb_MessageChoice.Controls.Add(this.btn_fileOpen);
			this.gb_MessageChoice.Controls.Add(this.rb_File);
			this.gb_MessageChoice.Controls.Add(this.lbl_text);
			this.gb_MessageChoice.Controls.Add(this.rb_Text);
			this.gb_MessageChoice.Controls.Add(this.lbl_file);
			this.gb_MessageChoice.Controls.Add(this.tb_Message);
			this.gb_MessageChoice.Controls.Add(this.lbl_key);
			this.gb_MessageChoice.Location = new System.Drawing.Point(4, 87);
			this.gb_MessageChoice.Name = "gb_MessageChoice";
			this.gb_MessageChoice.Size = new System.Drawing.Size(455, 395);
			this.gb_MessageChoice.TabIndex = 5;
			this.gb_MessageChoice.TabStop = false;
			this.gb_MessageChoice.Text = "Select Message Content";
			// 
			// btn_ClearStatus
			// 
			this.btn_ClearStatus.Location = new System.Drawing.Point(16, 167);
			this.btn_ClearStatus.Name = "btn_ClearStatus";
			this.btn_ClearStatus.Size = new System.Drawing.Size(62, 22);
			this.btn_ClearStatus.TabIndex = 11;
			this.btn_ClearStatus.Text = "Clear";
			this.btn_ClearStatus.UseVisualStyleBackColor = true;
			this.btn_ClearStatus.Click += new System.EventHandler(this.btn_Click);
			// 
			// tb_Key
			// 
			this.tb_Key.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.tb_Key.Location = new System.Drawing.Point(84, 87);
			this.tb_Key.Name = "tb_Key";
			this.tb_Key.Size = new System.Drawing.Size(353, 20);
			this.tb_Key.TabIndex = 9;
			// 
			// tb_FileName
			// 
			this.tb_FileName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.tb_FileName.DataBindings.Add(new System.Windows.Forms.Binding("Text", Properties.Settings.Default, "DefaultFileName", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.tb_FileName.Location = new System.Drawing.Point(84, 38);
			this.tb_FileName.Name = "tb_FileName";
			this.tb_FileName.Size = new System.Drawing.Size(310, 20);
			this.tb_FileName.TabIndex = 6;
			this.tb_FileName.Text = Properties.Settings.Default.DefaultFileName;
			this.tb_FileName.TextChanged += new System.EventHandler(this.ValueChanged);
			// 
			// lbl_Status
			// 
			this.lbl_Status.AutoSize = true;
			this.lbl_Status.Location = new System.Drawing.Point(6, 192);
			this.lbl_Status.Name = "lbl_Status";
			this.lbl_Status.Size = new System.Drawing.Size(43, 13);
			this.lbl_Status.TabIndex = 0;
			this.lbl_Status.Text = "Status :";
			// 
			// rtb_Status
			// 
			this.rtb_Status.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.rtb_Status.Font = new System.Drawing.Font("Microsoft Sans Serif", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.rtb_Status.HiglightColor = Khendys.Controls.RtfColor.White;
			this.rtb_Status.Location = new System.Drawing.Point(16, 208);
			this.rtb_Status.Name = "rtb_Status";
			this.rtb_Status.Size = new System.Drawing.Size(421, 167);
			this.rtb_Status.TabIndex = 12;
			this.rtb_Status.Text = "";
			this.rtb_Status.TextColor = Khendys.Controls.RtfColor.Black;
			// 
			// btn_fileOpen
			// 
			this.btn_fileOpen.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.btn_fileOpen.AutoEllipsis = true;
			this.btn_fileOpen.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btn_fileOpen.Location = new System.Drawing.Point(400, 34);
			this.btn_fileOpen.Name = "btn_fileOpen";
			this.btn_fileOpen.Size = new System.Drawing.Size(37, 23);
			this.btn_fileOpen.TabIndex = 7;
			this.btn_fileOpen.Text = ". . .";
			this.btn_fileOpen.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.btn_fileOpen.UseCompatibleTextRendering = true;
			this.btn_fileOpen.UseVisualStyleBackColor = true;
			this.btn_fileOpen.Click += new System.EventHandler(this.btn_Click);
			// 
			// rb_File
			// 
			this.rb_File.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.rb_File.Checked = true;
			this.rb_File.Location = new System.Drawing.Point(84, 19);
			this.rb_File.Name = "rb_File";
			this.rb_File.Size = new System.Drawing.Size(54, 21);
			this.rb_File.TabIndex = 5;
			this.rb_File.TabStop = true;
			this.rb_File.Text = "File";
			this.rb_File.UseVisualStyleBackColor = true;
			this.rb_File.CheckedChanged += new System.EventHandler(this.rb_CheckChanged);
			// 
			// lbl_text
			// 
			this.lbl_text.AutoSize = true;
			this.lbl_text.Location = new System.Drawing.Point(44, 113);
			this.lbl_text.Name = "lbl_text";
			this.lbl_text.Size = new System.Drawing.Size(34, 13);
			this.lbl_text.TabIndex = 0;
			this.lbl_text.Text = "Text :";
			// 
			// rb_Text
			// 
			this.rb_Text.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.rb_Text.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.rb_Text.Location = new System.Drawing.Point(84, 70);
			this.rb_Text.Name = "rb_Text";
			this.rb_Text.Size = new System.Drawing.Size(54, 17);
			this.rb_Text.TabIndex = 8;
			this.rb_Text.Text = "Text";
			this.rb_Text.UseVisualStyleBackColor = true;
			this.rb_Text.CheckedChanged += new System.EventHandler(this.rb_CheckChanged);
			// 
			// lbl_file
			// 
			this.lbl_file.AutoSize = true;
			this.lbl_file.Location = new System.Drawing.Point(18, 41);
			this.lbl_file.Name = "lbl_file";
			this.lbl_file.Size = new System.Drawing.Size(60, 13);
			this.lbl_file.TabIndex = 0;
			this.lbl_file.Text = "File Name :";
			// 
			// tb_Message
			// 
			this.tb_Message.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.tb_Message.Location = new System.Drawing.Point(84, 113);
			this.tb_Message.Multiline = true;
			this.tb_Message.Name = "tb_Message";
			this.tb_Message.Size = new System.Drawing.Size(353, 82);
			this.tb_Message.TabIndex = 10;
			// 
			// lbl_key
			// 
			this.lbl_key.AutoSize = true;
			this.lbl_key.Location = new System.Drawing.Point(4, 90);
			this.lbl_key.Name = "lbl_key";
			this.lbl_key.Size = new System.Drawing.Size(74, 13);
			this.lbl_key.TabIndex = 0;
			this.lbl_key.Text = "Message Key:";
			// 
			// cmb_Destinations
			// 
			this.cmb_Destinations.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.cmb_Destinations.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
			this.cmb_Destinations.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
			this.cmb_Destinations.FormattingEnabled = true;
			this.cmb_Destinations.Location = new System.Drawing.Point(20, 20);
			this.cmb_Destinations.Name = "cmb_Destinations";
			this.cmb_Destinations.Size = new System.Drawing.Size(353, 21);
			this.cmb_Destinations.TabIndex = 1;
			this.cmb_Destinations.SelectedIndexChanged += new System.EventHandler(this.SelectedIndexChanged);
			this.cmb_Destinations.Leave += new System.EventHandler(this.SelectedIndexChanged);
			this.cmb_Destinations.KeyDown += new System.Windows.Forms.KeyEventHandler(this.keyEvent);
			// 
			// lbl_SendDestination
			// 
			this.lbl_SendDestination.AutoSize = true;
			this.lbl_SendDestination.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lbl_SendDestination.Location = new System.Drawing.Point(8, 5);
			this.lbl_SendDestination.Name = "lbl_SendDestination";
			this.lbl_SendDestination.Size = new System.Drawing.Size(110, 13);
			this.lbl_SendDestination.TabIndex = 33;
			this.lbl_SendDestination.Text = "Send To Destination :";
			// 
			// btn_SetDefaults
			// 
			this.btn_SetDefaults.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.btn_SetDefaults.Location = new System.Drawing.Point(12, 210);
			this.btn_SetDefaults.Name = "btn_SetDefaults";
			this.btn_SetDefaults.Size = new System.Drawing.Size(89, 23);
			this.btn_SetDefaults.TabIndex = 6;
			this.btn_SetDefaults.Text = "Load Defaults";
			this.btn_SetDefaults.UseVisualStyleBackColor = true;
			this.btn_SetDefaults.Click += new System.EventHandler(this.btn_Click);
			// 
			// p_Connection
			// 
			this.p_Connection.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.p_Connection.Controls.Add(this.tc_ConnectOptons);
			this.p_Connection.Location = new System.Drawing.Point(0, 2);
			this.p_Connection.Name = "p_Connection";
			this.p_Connection.Size = new System.Drawing.Size(476, 520);
			this.p_Connection.TabIndex = 2;
			// 
			// tc_ConnectOptons
			// 
			this.tc_ConnectOptons.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.tc_ConnectOptons.Controls.Add(this.tp_SendMessage);
			this.tc_ConnectOptons.Controls.Add(this.tp_Server);
			this.tc_ConnectOptons.Controls.Add(this.tp_FactoryOptions);
			this.tc_ConnectOptons.Location = new System.Drawing.Point(3, 3);
			this.tc_ConnectOptons.Name = "tc_ConnectOptons";
			this.tc_ConnectOptons.SelectedIndex = 0;
			this.tc_ConnectOptons.Size = new System.Drawing.Size(470, 514);
			this.tc_ConnectOptons.TabIndex = 0;
			// 
			// tp_SendMessage
			// 
			this.tp_SendMessage.Controls.Add(this.cmb_ListenDestinations);
			this.tp_SendMessage.Controls.Add(this.cb_ListenQueue);
			this.tp_SendMessage.Controls.Add(this.label1);
			this.tp_SendMessage.Controls.Add(this.gb_MessageChoice);
			this.tp_SendMessage.Controls.Add(this.cmb_Destinations);
			this.tp_SendMessage.Controls.Add(this.cb_Queue);
			this.tp_SendMessage.Controls.Add(this.lbl_SendDestination);
			this.tp_SendMessage.Location = new System.Drawing.Point(4, 22);
			this.tp_SendMessage.Name = "tp_SendMessage";
			this.tp_SendMessage.Padding = new System.Windows.Forms.Padding(3);
			this.tp_SendMessage.Size = new System.Drawing.Size(462, 488);
			this.tp_SendMessage.TabIndex = 2;
			this.tp_SendMessage.Text = "Send Message";
			this.tp_SendMessage.UseVisualStyleBackColor = true;
			// 
			// cmb_ListenDestinations
			// 
			this.cmb_ListenDestinations.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.cmb_ListenDestinations.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
			this.cmb_ListenDestinations.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
			this.cmb_ListenDestinations.FormattingEnabled = true;
			this.cmb_ListenDestinations.Location = new System.Drawing.Point(20, 60);
			this.cmb_ListenDestinations.Name = "cmb_ListenDestinations";
			this.cmb_ListenDestinations.Size = new System.Drawing.Size(353, 21);
			this.cmb_ListenDestinations.TabIndex = 3;
			this.cmb_ListenDestinations.SelectedIndexChanged += new System.EventHandler(this.SelectedIndexChanged);
			this.cmb_ListenDestinations.Leave += new System.EventHandler(this.SelectedIndexChanged);
			this.cmb_ListenDestinations.KeyDown += new System.Windows.Forms.KeyEventHandler(this.keyEvent);
			// 
			// cb_ListenQueue
			// 
			this.cb_ListenQueue.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.cb_ListenQueue.AutoSize = true;
			this.cb_ListenQueue.CheckAlign = System.Drawing.ContentAlignment.BottomRight;
			this.cb_ListenQueue.Checked = Properties.Settings.Default.ListenQueue;
			this.cb_ListenQueue.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cb_ListenQueue.DataBindings.Add(new System.Windows.Forms.Binding("Checked", Properties.Settings.Default, "ListenQueue", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.cb_ListenQueue.Location = new System.Drawing.Point(379, 64);
			this.cb_ListenQueue.Name = "cb_ListenQueue";
			this.cb_ListenQueue.Size = new System.Drawing.Size(64, 17);
			this.cb_ListenQueue.TabIndex = 4;
			this.cb_ListenQueue.Text = "Queue :";
			this.cb_ListenQueue.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.cb_ListenQueue.UseVisualStyleBackColor = true;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label1.Location = new System.Drawing.Point(8, 44);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(114, 13);
			this.label1.TabIndex = 42;
			this.label1.Text = "Listen On Destination :";
			// 
			// cb_Queue
			// 
			this.cb_Queue.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.cb_Queue.AutoSize = true;
			this.cb_Queue.CheckAlign = System.Drawing.ContentAlignment.BottomRight;
			this.cb_Queue.Checked = Properties.Settings.Default.Queue;
			this.cb_Queue.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cb_Queue.DataBindings.Add(new System.Windows.Forms.Binding("Checked", Properties.Settings.Default, "Queue", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.cb_Queue.Location = new System.Drawing.Point(379, 24);
			this.cb_Queue.Name = "cb_Queue";
			this.cb_Queue.Size = new System.Drawing.Size(64, 17);
			this.cb_Queue.TabIndex = 2;
			this.cb_Queue.Text = "Queue :";
			this.cb_Queue.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.cb_Queue.UseVisualStyleBackColor = true;
			this.cb_Queue.CheckedChanged += new System.EventHandler(this.ValueChanged);
			// 
			// tp_Server
			// 
			this.tp_Server.Controls.Add(this.gb_Options);
			this.tp_Server.Controls.Add(this.pictureBox1);
			this.tp_Server.Controls.Add(this.cmb_AckMode);
			this.tp_Server.Controls.Add(this.lbl_AckMode);
			this.tp_Server.Controls.Add(this.lbl_ConnectID);
			this.tp_Server.Controls.Add(this.lbl_ClientID);
			this.tp_Server.Controls.Add(this.lbl_ConnectionURLs);
			this.tp_Server.Controls.Add(this.lbl_DefaultUser);
			this.tp_Server.Controls.Add(this.lbl_Password);
			this.tp_Server.Controls.Add(this.tb_DefaultPassword);
			this.tp_Server.Controls.Add(this.cb_Transacted);
			this.tp_Server.Controls.Add(this.tb_ConnectID);
			this.tp_Server.Controls.Add(this.tb_ClientID);
			this.tp_Server.Controls.Add(this.tb_ConnectionURLs);
			this.tp_Server.Controls.Add(this.tb_DefaultUser);
			this.tp_Server.Location = new System.Drawing.Point(4, 22);
			this.tp_Server.Name = "tp_Server";
			this.tp_Server.Padding = new System.Windows.Forms.Padding(3);
			this.tp_Server.Size = new System.Drawing.Size(462, 488);
			this.tp_Server.TabIndex = 0;
			this.tp_Server.Text = "Connection";
			this.tp_Server.UseVisualStyleBackColor = true;
			// 
			// gb_Options
			// 
			this.gb_Options.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.gb_Options.Controls.Add(this.lbl_ClientTranBuffSize);
			this.gb_Options.Controls.Add(this.btn_SetDefaults);
			this.gb_Options.Controls.Add(this.cb_Sequential);
			this.gb_Options.Controls.Add(this.cb_FaultTolerant);
			this.gb_Options.Controls.Add(this.cb_SelectorAtBroker);
			this.gb_Options.Controls.Add(this.nud_ClientTransactionBufferSize);
			this.gb_Options.Controls.Add(this.nud_PrefetchThreshold);
			this.gb_Options.Controls.Add(this.nud_DefaultTxnBatchSize);
			this.gb_Options.Controls.Add(this.lbl_PrefetchThreshold);
			this.gb_Options.Controls.Add(this.cb_DurableMessageOrder);
			this.gb_Options.Controls.Add(this.lbl_PrefetchCount);
			this.gb_Options.Controls.Add(this.nud_FaultTolerantReconnectTimeout);
			this.gb_Options.Controls.Add(this.lbl_PingInterval);
			this.gb_Options.Controls.Add(this.nud_InitialConnectTimeout);
			this.gb_Options.Controls.Add(this.lbl_FlowToDisk);
			this.gb_Options.Controls.Add(this.cb_LoadBalancing);
			this.gb_Options.Controls.Add(this.cmb_FlowToDisk);
			this.gb_Options.Controls.Add(this.nud_MonitorInterval);
			this.gb_Options.Controls.Add(this.lbl_MonitorInterval);
			this.gb_Options.Controls.Add(this.cb_PersistentDelivery);
			this.gb_Options.Controls.Add(this.lbl_InitialConnectTimeout);
			this.gb_Options.Controls.Add(this.nud_PingInterval);
			this.gb_Options.Controls.Add(this.lbl_FaultTolerantReconnectTimeout);
			this.gb_Options.Controls.Add(this.nud_PrefetchCount);
			this.gb_Options.Controls.Add(this.lbl_DefaultTxnBatchSize);
			this.gb_Options.Location = new System.Drawing.Point(3, 206);
			this.gb_Options.Name = "gb_Options";
			this.gb_Options.Size = new System.Drawing.Size(459, 246);
			this.gb_Options.TabIndex = 39;
			this.gb_Options.TabStop = false;
			// 
			// lbl_ClientTranBuffSize
			// 
			this.lbl_ClientTranBuffSize.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.lbl_ClientTranBuffSize.AutoSize = true;
			this.lbl_ClientTranBuffSize.Location = new System.Drawing.Point(183, 29);
			this.lbl_ClientTranBuffSize.Name = "lbl_ClientTranBuffSize";
			this.lbl_ClientTranBuffSize.Size = new System.Drawing.Size(152, 13);
			this.lbl_ClientTranBuffSize.TabIndex = 15;
			this.lbl_ClientTranBuffSize.Text = "Client Transaction Buffer Size :";
			this.lbl_ClientTranBuffSize.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// cb_Sequential
			// 
			this.cb_Sequential.AutoSize = true;
			this.cb_Sequential.CheckAlign = System.Drawing.ContentAlignment.BottomRight;
			this.cb_Sequential.Checked = Properties.Settings.Default.Sequential;
			this.cb_Sequential.DataBindings.Add(new System.Windows.Forms.Binding("Checked", Properties.Settings.Default, "Sequential", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.cb_Sequential.Location = new System.Drawing.Point(68, 143);
			this.cb_Sequential.Name = "cb_Sequential";
			this.cb_Sequential.Size = new System.Drawing.Size(82, 17);
			this.cb_Sequential.TabIndex = 38;
			this.cb_Sequential.Text = "Sequential :";
			this.cb_Sequential.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.cb_Sequential.UseVisualStyleBackColor = true;
			this.cb_Sequential.CheckedChanged += new System.EventHandler(this.ValueChanged);
			// 
			// cb_FaultTolerant
			// 
			this.cb_FaultTolerant.AutoSize = true;
			this.cb_FaultTolerant.CheckAlign = System.Drawing.ContentAlignment.BottomRight;
			this.cb_FaultTolerant.Checked = Properties.Settings.Default.FaultTolerant;
			this.cb_FaultTolerant.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cb_FaultTolerant.DataBindings.Add(new System.Windows.Forms.Binding("Checked", Properties.Settings.Default, "FaultTolerant", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.cb_FaultTolerant.Location = new System.Drawing.Point(53, 28);
			this.cb_FaultTolerant.Name = "cb_FaultTolerant";
			this.cb_FaultTolerant.Size = new System.Drawing.Size(97, 17);
			this.cb_FaultTolerant.TabIndex = 13;
			this.cb_FaultTolerant.Text = "Fault Tolerant :";
			this.cb_FaultTolerant.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.cb_FaultTolerant.UseVisualStyleBackColor = true;
			this.cb_FaultTolerant.CheckedChanged += new System.EventHandler(this.ValueChanged);
			// 
			// cb_SelectorAtBroker
			// 
			this.cb_SelectorAtBroker.AutoSize = true;
			this.cb_SelectorAtBroker.CheckAlign = System.Drawing.ContentAlignment.BottomRight;
			this.cb_SelectorAtBroker.Checked = Properties.Settings.Default.SelectorAtBroker;
			this.cb_SelectorAtBroker.DataBindings.Add(new System.Windows.Forms.Binding("Checked", Properties.Settings.Default, "SelectorAtBroker", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.cb_SelectorAtBroker.Location = new System.Drawing.Point(32, 120);
			this.cb_SelectorAtBroker.Name = "cb_SelectorAtBroker";
			this.cb_SelectorAtBroker.Size = new System.Drawing.Size(118, 17);
			this.cb_SelectorAtBroker.TabIndex = 37;
			this.cb_SelectorAtBroker.Text = "Selector At Broker :";
			this.cb_SelectorAtBroker.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.cb_SelectorAtBroker.UseVisualStyleBackColor = true;
			this.cb_SelectorAtBroker.CheckedChanged += new System.EventHandler(this.ValueChanged);
			// 
			// nud_ClientTransactionBufferSize
			// 
			this.nud_ClientTransactionBufferSize.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.nud_ClientTransactionBufferSize.DataBindings.Add(new System.Windows.Forms.Binding("Value", Properties.Settings.Default, "ClientTransactionBufferSize", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.nud_ClientTransactionBufferSize.Location = new System.Drawing.Point(341, 27);
			this.nud_ClientTransactionBufferSize.Minimum = new decimal(new int[] { 1, 0, 0, -2147483648 });
			this.nud_ClientTransactionBufferSize.Name = "nud_ClientTransactionBufferSize";
			this.nud_ClientTransactionBufferSize.Size = new System.Drawing.Size(105, 20);
			this.nud_ClientTransactionBufferSize.TabIndex = 16;
			this.nud_ClientTransactionBufferSize.Value = Properties.Settings.Default.ClientTransactionBufferSize;
			this.nud_ClientTransactionBufferSize.ValueChanged += new System.EventHandler(this.ValueChanged);
			// 
			// nud_PrefetchThreshold
			// 
			this.nud_PrefetchThreshold.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.nud_PrefetchThreshold.DataBindings.Add(new System.Windows.Forms.Binding("Value", Properties.Settings.Default, "PrefetchThreshold", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.nud_PrefetchThreshold.Location = new System.Drawing.Point(341, 188);
			this.nud_PrefetchThreshold.Minimum = new decimal(new int[] { 1, 0, 0, -2147483648 });
			this.nud_PrefetchThreshold.Name = "nud_PrefetchThreshold";
			this.nud_PrefetchThreshold.Size = new System.Drawing.Size(105, 20);
			this.nud_PrefetchThreshold.TabIndex = 36;
			this.nud_PrefetchThreshold.Value = Properties.Settings.Default.PrefetchThreshold;
			this.nud_PrefetchThreshold.ValueChanged += new System.EventHandler(this.ValueChanged);
			// 
			// nud_DefaultTxnBatchSize
			// 
			this.nud_DefaultTxnBatchSize.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.nud_DefaultTxnBatchSize.DataBindings.Add(new System.Windows.Forms.Binding("Value", Properties.Settings.Default, "DefaultTxnBatchSize", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.nud_DefaultTxnBatchSize.Location = new System.Drawing.Point(341, 50);
			this.nud_DefaultTxnBatchSize.Minimum = new decimal(new int[] { 1, 0, 0, -2147483648 });
			this.nud_DefaultTxnBatchSize.Name = "nud_DefaultTxnBatchSize";
			this.nud_DefaultTxnBatchSize.Size = new System.Drawing.Size(105, 20);
			this.nud_DefaultTxnBatchSize.TabIndex = 18;
			this.nud_DefaultTxnBatchSize.Value = Properties.Settings.Default.DefaultTxnBatchSize;
			this.nud_DefaultTxnBatchSize.ValueChanged += new System.EventHandler(this.ValueChanged);
			// 
			// lbl_PrefetchThreshold
			// 
			this.lbl_PrefetchThreshold.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.lbl_PrefetchThreshold.AutoSize = true;
			this.lbl_PrefetchThreshold.Location = new System.Drawing.Point(229, 190);
			this.lbl_PrefetchThreshold.Name = "lbl_PrefetchThreshold";
			this.lbl_PrefetchThreshold.Size = new System.Drawing.Size(106, 13);
			this.lbl_PrefetchThreshold.TabIndex = 35;
			this.lbl_PrefetchThreshold.Text = "Prefetch Threshold  :";
			this.lbl_PrefetchThreshold.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// cb_DurableMessageOrder
			// 
			this.cb_DurableMessageOrder.AutoSize = true;
			this.cb_DurableMessageOrder.CheckAlign = System.Drawing.ContentAlignment.BottomRight;
			this.cb_DurableMessageOrder.Checked = Properties.Settings.Default.DurableMessageOrder;
			this.cb_DurableMessageOrder.DataBindings.Add(new System.Windows.Forms.Binding("Checked", Properties.Settings.Default, "DurableMessageOrder", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.cb_DurableMessageOrder.Location = new System.Drawing.Point(6, 51);
			this.cb_DurableMessageOrder.Name = "cb_DurableMessageOrder";
			this.cb_DurableMessageOrder.Size = new System.Drawing.Size(144, 17);
			this.cb_DurableMessageOrder.TabIndex = 19;
			this.cb_DurableMessageOrder.Text = "Durable Message Order :";
			this.cb_DurableMessageOrder.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.cb_DurableMessageOrder.UseVisualStyleBackColor = true;
			this.cb_DurableMessageOrder.CheckedChanged += new System.EventHandler(this.ValueChanged);
			// 
			// lbl_PrefetchCount
			// 
			this.lbl_PrefetchCount.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.lbl_PrefetchCount.AutoSize = true;
			this.lbl_PrefetchCount.Location = new System.Drawing.Point(248, 167);
			this.lbl_PrefetchCount.Name = "lbl_PrefetchCount";
			this.lbl_PrefetchCount.Size = new System.Drawing.Size(87, 13);
			this.lbl_PrefetchCount.TabIndex = 33;
			this.lbl_PrefetchCount.Text = "Prefetch Count  :";
			this.lbl_PrefetchCount.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// nud_FaultTolerantReconnectTimeout
			// 
			this.nud_FaultTolerantReconnectTimeout.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.nud_FaultTolerantReconnectTimeout.DataBindings.Add(new System.Windows.Forms.Binding("Value", Properties.Settings.Default, "FaultTolerantReconnectTimeout", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.nud_FaultTolerantReconnectTimeout.Location = new System.Drawing.Point(341, 73);
			this.nud_FaultTolerantReconnectTimeout.Minimum = new decimal(new int[] { 1, 0, 0, -2147483648 });
			this.nud_FaultTolerantReconnectTimeout.Name = "nud_FaultTolerantReconnectTimeout";
			this.nud_FaultTolerantReconnectTimeout.Size = new System.Drawing.Size(105, 20);
			this.nud_FaultTolerantReconnectTimeout.TabIndex = 22;
			this.nud_FaultTolerantReconnectTimeout.Value = Properties.Settings.Default.FaultTolerantReconnectTimeout;
			this.nud_FaultTolerantReconnectTimeout.ValueChanged += new System.EventHandler(this.ValueChanged);
			// 
			// lbl_PingInterval
			// 
			this.lbl_PingInterval.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.lbl_PingInterval.AutoSize = true;
			this.lbl_PingInterval.Location = new System.Drawing.Point(260, 144);
			this.lbl_PingInterval.Name = "lbl_PingInterval";
			this.lbl_PingInterval.Size = new System.Drawing.Size(75, 13);
			this.lbl_PingInterval.TabIndex = 31;
			this.lbl_PingInterval.Text = "Ping Interval  :";
			this.lbl_PingInterval.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// nud_InitialConnectTimeout
			// 
			this.nud_InitialConnectTimeout.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.nud_InitialConnectTimeout.DataBindings.Add(new System.Windows.Forms.Binding("Value", Properties.Settings.Default, "InitialConnectTimeout", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.nud_InitialConnectTimeout.Location = new System.Drawing.Point(341, 96);
			this.nud_InitialConnectTimeout.Minimum = new decimal(new int[] { 1, 0, 0, -2147483648 });
			this.nud_InitialConnectTimeout.Name = "nud_InitialConnectTimeout";
			this.nud_InitialConnectTimeout.Size = new System.Drawing.Size(105, 20);
			this.nud_InitialConnectTimeout.TabIndex = 24;
			this.nud_InitialConnectTimeout.Value = Properties.Settings.Default.InitialConnectTimeout;
			this.nud_InitialConnectTimeout.ValueChanged += new System.EventHandler(this.ValueChanged);
			// 
			// lbl_FlowToDisk
			// 
			this.lbl_FlowToDisk.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.lbl_FlowToDisk.AutoSize = true;
			this.lbl_FlowToDisk.Location = new System.Drawing.Point(207, 215);
			this.lbl_FlowToDisk.Name = "lbl_FlowToDisk";
			this.lbl_FlowToDisk.Size = new System.Drawing.Size(75, 13);
			this.lbl_FlowToDisk.TabIndex = 29;
			this.lbl_FlowToDisk.Text = "Flow To Disk :";
			this.lbl_FlowToDisk.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// cb_LoadBalancing
			// 
			this.cb_LoadBalancing.AutoSize = true;
			this.cb_LoadBalancing.CheckAlign = System.Drawing.ContentAlignment.BottomRight;
			this.cb_LoadBalancing.Checked = Properties.Settings.Default.LoadBalancing;
			this.cb_LoadBalancing.DataBindings.Add(new System.Windows.Forms.Binding("Checked", Properties.Settings.Default, "LoadBalancing", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.cb_LoadBalancing.Location = new System.Drawing.Point(44, 74);
			this.cb_LoadBalancing.Name = "cb_LoadBalancing";
			this.cb_LoadBalancing.Size = new System.Drawing.Size(106, 17);
			this.cb_LoadBalancing.TabIndex = 25;
			this.cb_LoadBalancing.Text = "Load Balancing :";
			this.cb_LoadBalancing.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.cb_LoadBalancing.UseVisualStyleBackColor = true;
			this.cb_LoadBalancing.CheckedChanged += new System.EventHandler(this.ValueChanged);
			// 
			// cmb_FlowToDisk
			// 
			this.cmb_FlowToDisk.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.cmb_FlowToDisk.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmb_FlowToDisk.FormattingEnabled = true;
			this.cmb_FlowToDisk.Location = new System.Drawing.Point(288, 212);
			this.cmb_FlowToDisk.MaxDropDownItems = 3;
			this.cmb_FlowToDisk.Name = "cmb_FlowToDisk";
			this.cmb_FlowToDisk.Size = new System.Drawing.Size(158, 21);
			this.cmb_FlowToDisk.TabIndex = 28;
			this.cmb_FlowToDisk.SelectedIndexChanged += new System.EventHandler(this.SelectedIndexChanged);
			// 
			// nud_MonitorInterval
			// 
			this.nud_MonitorInterval.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.nud_MonitorInterval.DataBindings.Add(new System.Windows.Forms.Binding("Value", Properties.Settings.Default, "MonitorInterval", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.nud_MonitorInterval.Location = new System.Drawing.Point(341, 119);
			this.nud_MonitorInterval.Minimum = new decimal(new int[] { 1, 0, 0, -2147483648 });
			this.nud_MonitorInterval.Name = "nud_MonitorInterval";
			this.nud_MonitorInterval.Size = new System.Drawing.Size(105, 20);
			this.nud_MonitorInterval.TabIndex = 27;
			this.nud_MonitorInterval.Value = Properties.Settings.Default.MonitorInterval;
			this.nud_MonitorInterval.ValueChanged += new System.EventHandler(this.ValueChanged);
			// 
			// lbl_MonitorInterval
			// 
			this.lbl_MonitorInterval.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.lbl_MonitorInterval.AutoSize = true;
			this.lbl_MonitorInterval.Location = new System.Drawing.Point(249, 121);
			this.lbl_MonitorInterval.Name = "lbl_MonitorInterval";
			this.lbl_MonitorInterval.Size = new System.Drawing.Size(86, 13);
			this.lbl_MonitorInterval.TabIndex = 26;
			this.lbl_MonitorInterval.Text = "Monitor Interval :";
			this.lbl_MonitorInterval.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// cb_PersistentDelivery
			// 
			this.cb_PersistentDelivery.AutoSize = true;
			this.cb_PersistentDelivery.CheckAlign = System.Drawing.ContentAlignment.BottomRight;
			this.cb_PersistentDelivery.Checked = Properties.Settings.Default.PersistentDelivery;
			this.cb_PersistentDelivery.DataBindings.Add(new System.Windows.Forms.Binding("Checked", Properties.Settings.Default, "PersistentDelivery", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.cb_PersistentDelivery.Location = new System.Drawing.Point(31, 97);
			this.cb_PersistentDelivery.Name = "cb_PersistentDelivery";
			this.cb_PersistentDelivery.Size = new System.Drawing.Size(119, 17);
			this.cb_PersistentDelivery.TabIndex = 30;
			this.cb_PersistentDelivery.Text = "Persistent Delivery :";
			this.cb_PersistentDelivery.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.cb_PersistentDelivery.UseVisualStyleBackColor = true;
			this.cb_PersistentDelivery.CheckedChanged += new System.EventHandler(this.ValueChanged);
			// 
			// lbl_InitialConnectTimeout
			// 
			this.lbl_InitialConnectTimeout.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.lbl_InitialConnectTimeout.AutoSize = true;
			this.lbl_InitialConnectTimeout.Location = new System.Drawing.Point(214, 98);
			this.lbl_InitialConnectTimeout.Name = "lbl_InitialConnectTimeout";
			this.lbl_InitialConnectTimeout.Size = new System.Drawing.Size(121, 13);
			this.lbl_InitialConnectTimeout.TabIndex = 23;
			this.lbl_InitialConnectTimeout.Text = "Initial Connect Timeout :";
			this.lbl_InitialConnectTimeout.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// nud_PingInterval
			// 
			this.nud_PingInterval.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.nud_PingInterval.DataBindings.Add(new System.Windows.Forms.Binding("Value", Properties.Settings.Default, "PingInterval", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.nud_PingInterval.Location = new System.Drawing.Point(341, 142);
			this.nud_PingInterval.Minimum = new decimal(new int[] { 1, 0, 0, -2147483648 });
			this.nud_PingInterval.Name = "nud_PingInterval";
			this.nud_PingInterval.Size = new System.Drawing.Size(105, 20);
			this.nud_PingInterval.TabIndex = 32;
			this.nud_PingInterval.Value = Properties.Settings.Default.PingInterval;
			this.nud_PingInterval.ValueChanged += new System.EventHandler(this.ValueChanged);
			// 
			// lbl_FaultTolerantReconnectTimeout
			// 
			this.lbl_FaultTolerantReconnectTimeout.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.lbl_FaultTolerantReconnectTimeout.AutoSize = true;
			this.lbl_FaultTolerantReconnectTimeout.Location = new System.Drawing.Point(160, 75);
			this.lbl_FaultTolerantReconnectTimeout.Name = "lbl_FaultTolerantReconnectTimeout";
			this.lbl_FaultTolerantReconnectTimeout.Size = new System.Drawing.Size(175, 13);
			this.lbl_FaultTolerantReconnectTimeout.TabIndex = 21;
			this.lbl_FaultTolerantReconnectTimeout.Text = "Fault Tolerant Reconnect Timeout :";
			this.lbl_FaultTolerantReconnectTimeout.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// nud_PrefetchCount
			// 
			this.nud_PrefetchCount.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.nud_PrefetchCount.DataBindings.Add(new System.Windows.Forms.Binding("Value", Properties.Settings.Default, "PrefetchCount", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.nud_PrefetchCount.Location = new System.Drawing.Point(341, 165);
			this.nud_PrefetchCount.Minimum = new decimal(new int[] { 1, 0, 0, -2147483648 });
			this.nud_PrefetchCount.Name = "nud_PrefetchCount";
			this.nud_PrefetchCount.Size = new System.Drawing.Size(105, 20);
			this.nud_PrefetchCount.TabIndex = 34;
			this.nud_PrefetchCount.Value = Properties.Settings.Default.PrefetchCount;
			this.nud_PrefetchCount.ValueChanged += new System.EventHandler(this.ValueChanged);
			// 
			// lbl_DefaultTxnBatchSize
			// 
			this.lbl_DefaultTxnBatchSize.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.lbl_DefaultTxnBatchSize.AutoSize = true;
			this.lbl_DefaultTxnBatchSize.Location = new System.Drawing.Point(175, 52);
			this.lbl_DefaultTxnBatchSize.Name = "lbl_DefaultTxnBatchSize";
			this.lbl_DefaultTxnBatchSize.Size = new System.Drawing.Size(160, 13);
			this.lbl_DefaultTxnBatchSize.TabIndex = 17;
			this.lbl_DefaultTxnBatchSize.Text = "Default Transaction Batch Size :";
			this.lbl_DefaultTxnBatchSize.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// pictureBox1
			// 
			this.pictureBox1.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.pictureBox1.BackColor = System.Drawing.SystemColors.Window;
			this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.InitialImage = null;
			this.pictureBox1.Location = new System.Drawing.Point(261, 58);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(184, 110);
			this.pictureBox1.TabIndex = 33;
			this.pictureBox1.TabStop = false;
			// 
			// cmb_AckMode
			// 
			this.cmb_AckMode.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.cmb_AckMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmb_AckMode.FormattingEnabled = true;
			this.cmb_AckMode.Location = new System.Drawing.Point(15, 181);
			this.cmb_AckMode.Name = "cmb_AckMode";
			this.cmb_AckMode.Size = new System.Drawing.Size(212, 21);
			this.cmb_AckMode.TabIndex = 32;
			this.cmb_AckMode.SelectedIndexChanged += new System.EventHandler(this.SelectedIndexChanged);
			// 
			// lbl_AckMode
			// 
			this.lbl_AckMode.AutoSize = true;
			this.lbl_AckMode.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lbl_AckMode.Location = new System.Drawing.Point(3, 166);
			this.lbl_AckMode.Name = "lbl_AckMode";
			this.lbl_AckMode.Size = new System.Drawing.Size(102, 13);
			this.lbl_AckMode.TabIndex = 30;
			this.lbl_AckMode.Text = "Session Ack Mode :";
			// 
			// lbl_ConnectID
			// 
			this.lbl_ConnectID.AutoSize = true;
			this.lbl_ConnectID.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lbl_ConnectID.Location = new System.Drawing.Point(6, 81);
			this.lbl_ConnectID.Name = "lbl_ConnectID";
			this.lbl_ConnectID.Size = new System.Drawing.Size(78, 13);
			this.lbl_ConnectID.TabIndex = 14;
			this.lbl_ConnectID.Text = "Connection ID:";
			// 
			// lbl_ClientID
			// 
			this.lbl_ClientID.AutoSize = true;
			this.lbl_ClientID.Location = new System.Drawing.Point(6, 123);
			this.lbl_ClientID.Name = "lbl_ClientID";
			this.lbl_ClientID.Size = new System.Drawing.Size(50, 13);
			this.lbl_ClientID.TabIndex = 12;
			this.lbl_ClientID.Text = "Client ID:";
			// 
			// lbl_ConnectionURLs
			// 
			this.lbl_ConnectionURLs.AutoSize = true;
			this.lbl_ConnectionURLs.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lbl_ConnectionURLs.Location = new System.Drawing.Point(6, 3);
			this.lbl_ConnectionURLs.Name = "lbl_ConnectionURLs";
			this.lbl_ConnectionURLs.Size = new System.Drawing.Size(110, 13);
			this.lbl_ConnectionURLs.TabIndex = 6;
			this.lbl_ConnectionURLs.Text = "Connection URLs:";
			// 
			// lbl_DefaultUser
			// 
			this.lbl_DefaultUser.AutoSize = true;
			this.lbl_DefaultUser.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lbl_DefaultUser.Location = new System.Drawing.Point(6, 42);
			this.lbl_DefaultUser.Name = "lbl_DefaultUser";
			this.lbl_DefaultUser.Size = new System.Drawing.Size(37, 13);
			this.lbl_DefaultUser.TabIndex = 8;
			this.lbl_DefaultUser.Text = "User:";
			// 
			// lbl_Password
			// 
			this.lbl_Password.AutoSize = true;
			this.lbl_Password.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lbl_Password.Location = new System.Drawing.Point(119, 42);
			this.lbl_Password.Name = "lbl_Password";
			this.lbl_Password.Size = new System.Drawing.Size(65, 13);
			this.lbl_Password.TabIndex = 10;
			this.lbl_Password.Text = "Password:";
			// 
			// tb_DefaultPassword
			// 
			this.tb_DefaultPassword.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.tb_DefaultPassword.DataBindings.Add(new System.Windows.Forms.Binding("Text", Properties.Settings.Default, "DefaultPassword", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.tb_DefaultPassword.Location = new System.Drawing.Point(132, 58);
			this.tb_DefaultPassword.Name = "tb_DefaultPassword";
			this.tb_DefaultPassword.PasswordChar = '*';
			this.tb_DefaultPassword.Size = new System.Drawing.Size(95, 20);
			this.tb_DefaultPassword.TabIndex = 11;
			this.tb_DefaultPassword.Text = Properties.Settings.Default.DefaultPassword;
			this.tb_DefaultPassword.TextChanged += new System.EventHandler(this.ValueChanged);
			// 
			// cb_Transacted
			// 
			this.cb_Transacted.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.cb_Transacted.AutoSize = true;
			this.cb_Transacted.CheckAlign = System.Drawing.ContentAlignment.BottomRight;
			this.cb_Transacted.Checked = Properties.Settings.Default.Transacted;
			this.cb_Transacted.DataBindings.Add(new System.Windows.Forms.Binding("Checked", Properties.Settings.Default, "Transacted", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.cb_Transacted.Enabled = false;
			this.cb_Transacted.Location = new System.Drawing.Point(357, 183);
			this.cb_Transacted.Name = "cb_Transacted";
			this.cb_Transacted.Size = new System.Drawing.Size(86, 17);
			this.cb_Transacted.TabIndex = 31;
			this.cb_Transacted.Text = "Transacted :";
			this.cb_Transacted.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.cb_Transacted.UseVisualStyleBackColor = true;
			this.cb_Transacted.CheckedChanged += new System.EventHandler(this.ValueChanged);
			// 
			// tb_ConnectID
			// 
			this.tb_ConnectID.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.tb_ConnectID.DataBindings.Add(new System.Windows.Forms.Binding("Text", Properties.Settings.Default, "ConnectID", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.tb_ConnectID.Location = new System.Drawing.Point(18, 97);
			this.tb_ConnectID.Name = "tb_ConnectID";
			this.tb_ConnectID.Size = new System.Drawing.Size(209, 20);
			this.tb_ConnectID.TabIndex = 15;
			this.tb_ConnectID.Text = Properties.Settings.Default.ConnectID;
			this.tb_ConnectID.TextChanged += new System.EventHandler(this.ValueChanged);
			// 
			// tb_ClientID
			// 
			this.tb_ClientID.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.tb_ClientID.DataBindings.Add(new System.Windows.Forms.Binding("Text", Properties.Settings.Default, "ClientID", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.tb_ClientID.Location = new System.Drawing.Point(18, 139);
			this.tb_ClientID.Name = "tb_ClientID";
			this.tb_ClientID.Size = new System.Drawing.Size(209, 20);
			this.tb_ClientID.TabIndex = 13;
			this.tb_ClientID.Text = Properties.Settings.Default.ClientID;
			this.tb_ClientID.TextChanged += new System.EventHandler(this.ValueChanged);
			// 
			// tb_ConnectionURLs
			// 
			this.tb_ConnectionURLs.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.tb_ConnectionURLs.DataBindings.Add(new System.Windows.Forms.Binding("Text", Properties.Settings.Default, "ConnectionURLs", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.tb_ConnectionURLs.Location = new System.Drawing.Point(18, 19);
			this.tb_ConnectionURLs.Name = "tb_ConnectionURLs";
			this.tb_ConnectionURLs.Size = new System.Drawing.Size(427, 20);
			this.tb_ConnectionURLs.TabIndex = 7;
			this.tb_ConnectionURLs.Text = Properties.Settings.Default.ConnectionURLs;
			this.tb_ConnectionURLs.TextChanged += new System.EventHandler(this.ValueChanged);
			// 
			// tb_DefaultUser
			// 
			this.tb_DefaultUser.DataBindings.Add(new System.Windows.Forms.Binding("Text", Properties.Settings.Default, "DefaultUser", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.tb_DefaultUser.Location = new System.Drawing.Point(18, 58);
			this.tb_DefaultUser.Name = "tb_DefaultUser";
			this.tb_DefaultUser.Size = new System.Drawing.Size(95, 20);
			this.tb_DefaultUser.TabIndex = 9;
			this.tb_DefaultUser.Text = Properties.Settings.Default.DefaultUser;
			this.tb_DefaultUser.TextChanged += new System.EventHandler(this.ValueChanged);
			// 
			// tp_FactoryOptions
			// 
			this.tp_FactoryOptions.Controls.Add(this.cb_StatusBullets);
			this.tp_FactoryOptions.Controls.Add(this.btn_TraceFileOpen);
			this.tp_FactoryOptions.Controls.Add(this.lbl_TraceResponseFile);
			this.tp_FactoryOptions.Controls.Add(this.lbl_MaxLogSize);
			this.tp_FactoryOptions.Controls.Add(this.cb_TraceResponseMessagesToFile);
			this.tp_FactoryOptions.Controls.Add(this.tb_TraceResponseFile);
			this.tp_FactoryOptions.Controls.Add(this.nud_MaxLogSize);
			this.tp_FactoryOptions.Controls.Add(this.cb_TraceResponseMessages);
			this.tp_FactoryOptions.Location = new System.Drawing.Point(4, 22);
			this.tp_FactoryOptions.Name = "tp_FactoryOptions";
			this.tp_FactoryOptions.Padding = new System.Windows.Forms.Padding(3);
			this.tp_FactoryOptions.Size = new System.Drawing.Size(462, 488);
			this.tp_FactoryOptions.TabIndex = 1;
			this.tp_FactoryOptions.Text = "Options";
			this.tp_FactoryOptions.UseVisualStyleBackColor = true;
			// 
			// cb_StatusBullets
			// 
			this.cb_StatusBullets.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.cb_StatusBullets.AutoSize = true;
			this.cb_StatusBullets.CheckAlign = System.Drawing.ContentAlignment.BottomRight;
			this.cb_StatusBullets.Checked = Properties.Settings.Default.BulletedResponseMessages;
			this.cb_StatusBullets.DataBindings.Add(new System.Windows.Forms.Binding("Checked", Properties.Settings.Default, "BulletedResponseMessages", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.cb_StatusBullets.Location = new System.Drawing.Point(269, 100);
			this.cb_StatusBullets.Name = "cb_StatusBullets";
			this.cb_StatusBullets.Size = new System.Drawing.Size(178, 17);
			this.cb_StatusBullets.TabIndex = 44;
			this.cb_StatusBullets.Text = "Bulleted Response  Messages  :";
			this.cb_StatusBullets.TextAlign = System.Drawing.ContentAlignment.TopLeft;
			this.cb_StatusBullets.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
			this.cb_StatusBullets.UseVisualStyleBackColor = true;
			// 
			// btn_TraceFileOpen
			// 
			this.btn_TraceFileOpen.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.btn_TraceFileOpen.AutoEllipsis = true;
			this.btn_TraceFileOpen.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btn_TraceFileOpen.Location = new System.Drawing.Point(410, 71);
			this.btn_TraceFileOpen.Name = "btn_TraceFileOpen";
			this.btn_TraceFileOpen.Size = new System.Drawing.Size(37, 23);
			this.btn_TraceFileOpen.TabIndex = 43;
			this.btn_TraceFileOpen.Text = ". . .";
			this.btn_TraceFileOpen.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.btn_TraceFileOpen.UseCompatibleTextRendering = true;
			this.btn_TraceFileOpen.UseVisualStyleBackColor = true;
			this.btn_TraceFileOpen.Click += new System.EventHandler(this.btn_Click);
			// 
			// lbl_TraceResponseFile
			// 
			this.lbl_TraceResponseFile.AutoSize = true;
			this.lbl_TraceResponseFile.Location = new System.Drawing.Point(6, 55);
			this.lbl_TraceResponseFile.Name = "lbl_TraceResponseFile";
			this.lbl_TraceResponseFile.Size = new System.Drawing.Size(142, 13);
			this.lbl_TraceResponseFile.TabIndex = 42;
			this.lbl_TraceResponseFile.Text = "Trace Response File Name :";
			// 
			// lbl_MaxLogSize
			// 
			this.lbl_MaxLogSize.AutoSize = true;
			this.lbl_MaxLogSize.Location = new System.Drawing.Point(6, 16);
			this.lbl_MaxLogSize.Name = "lbl_MaxLogSize";
			this.lbl_MaxLogSize.Size = new System.Drawing.Size(101, 13);
			this.lbl_MaxLogSize.TabIndex = 36;
			this.lbl_MaxLogSize.Text = "Maximum Log Size :";
			// 
			// cb_TraceResponseMessagesToFile
			// 
			this.cb_TraceResponseMessagesToFile.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.cb_TraceResponseMessagesToFile.AutoSize = true;
			this.cb_TraceResponseMessagesToFile.CheckAlign = System.Drawing.ContentAlignment.BottomRight;
			this.cb_TraceResponseMessagesToFile.Checked = Properties.Settings.Default.TraceResponseMessagesToFile;
			this.cb_TraceResponseMessagesToFile.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cb_TraceResponseMessagesToFile.DataBindings.Add(new System.Windows.Forms.Binding("Checked", Properties.Settings.Default, "TraceResponseMessagesToFile", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.cb_TraceResponseMessagesToFile.Location = new System.Drawing.Point(247, 51);
			this.cb_TraceResponseMessagesToFile.Name = "cb_TraceResponseMessagesToFile";
			this.cb_TraceResponseMessagesToFile.Size = new System.Drawing.Size(200, 17);
			this.cb_TraceResponseMessagesToFile.TabIndex = 38;
			this.cb_TraceResponseMessagesToFile.Text = "Trace Response  Messages To File :";
			this.cb_TraceResponseMessagesToFile.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.cb_TraceResponseMessagesToFile.UseVisualStyleBackColor = true;
			// 
			// tb_TraceResponseFile
			// 
			this.tb_TraceResponseFile.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.tb_TraceResponseFile.DataBindings.Add(new System.Windows.Forms.Binding("Text", Properties.Settings.Default, "TraceResponseFile", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.tb_TraceResponseFile.Location = new System.Drawing.Point(18, 71);
			this.tb_TraceResponseFile.Name = "tb_TraceResponseFile";
			this.tb_TraceResponseFile.Size = new System.Drawing.Size(386, 20);
			this.tb_TraceResponseFile.TabIndex = 41;
			this.tb_TraceResponseFile.Text = Properties.Settings.Default.TraceResponseFile;
			this.tb_TraceResponseFile.TextChanged += new System.EventHandler(this.ValueChanged);
			// 
			// nud_MaxLogSize
			// 
			this.nud_MaxLogSize.DataBindings.Add(new System.Windows.Forms.Binding("Value", Properties.Settings.Default, "MaxLogSize", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.nud_MaxLogSize.Location = new System.Drawing.Point(18, 32);
			this.nud_MaxLogSize.Maximum = new decimal(new int[] { 1024, 0, 0, 0 });
			this.nud_MaxLogSize.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.nud_MaxLogSize.Name = "nud_MaxLogSize";
			this.nud_MaxLogSize.Size = new System.Drawing.Size(105, 20);
			this.nud_MaxLogSize.TabIndex = 37;
			this.nud_MaxLogSize.Value = Properties.Settings.Default.MaxLogSize;
			this.nud_MaxLogSize.ValueChanged += new System.EventHandler(this.ValueChanged);
			// 
			// cb_TraceResponseMessages
			// 
			this.cb_TraceResponseMessages.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.cb_TraceResponseMessages.AutoSize = true;
			this.cb_TraceResponseMessages.CheckAlign = System.Drawing.ContentAlignment.BottomRight;
			this.cb_TraceResponseMessages.Checked = Properties.Settings.Default.TraceResponseMessages;
			this.cb_TraceResponseMessages.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cb_TraceResponseMessages.DataBindings.Add(new System.Windows.Forms.Binding("Checked", Properties.Settings.Default, "TraceResponseMessages", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.cb_TraceResponseMessages.Location = new System.Drawing.Point(279, 15);
			this.cb_TraceResponseMessages.Name = "cb_TraceResponseMessages";
			this.cb_TraceResponseMessages.Size = new System.Drawing.Size(168, 17);
			this.cb_TraceResponseMessages.TabIndex = 35;
			this.cb_TraceResponseMessages.Text = "Trace Response  Messages  :";
			this.cb_TraceResponseMessages.TextAlign = System.Drawing.ContentAlignment.TopLeft;
			this.cb_TraceResponseMessages.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
			this.cb_TraceResponseMessages.UseVisualStyleBackColor = true;
			this.cb_TraceResponseMessages.CheckedChanged += new System.EventHandler(this.ValueChanged);
			// 
			// panel1
			// 
			this.panel1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.panel1.Controls.Add(this.pictureBox2);
			this.panel1.Controls.Add(this.p_Message);
			this.panel1.Location = new System.Drawing.Point(3, 525);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(473, 62);
			this.panel1.TabIndex = 3;
			// 
			// ofd_GetMessageFile
			// 
			this.ofd_GetMessageFile.FileName = Properties.Settings.Default.DefaultFileName;
			this.ofd_GetMessageFile.Filter = "Text|*.txt|All Files|*.*";
			this.ofd_GetMessageFile.InitialDirectory = Properties.Settings.Default.InitialDirectory;
			// 
			// sfd_TraceResponseFile
			// 
			this.sfd_TraceResponseFile.FileName = ".\\log";
			this.sfd_TraceResponseFile.Filter = "Log Files|*.log|All Files|*.*";
			this.sfd_TraceResponseFile.InitialDirectory = Properties.Settings.Default.TraceResponseFileInitFolder;
			this.sfd_TraceResponseFile.SupportMultiDottedExtensions = true;
			// 
			// MessageGeneratorForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.ClientSize = new System.Drawing.Size(478, 612);
			this.Controls.Add(this.p_Connection);
			this.Controls.Add(this.statusStrip1);
			this.Controls.Add(this.panel1);
			this.MinimumSize = new System.Drawing.Size(486, 639);
			this.Name = "MessageGeneratorForm";
			this.Text = "MessageGeneratorForm";
			this.Load += new System.EventHandler(this.MessageGeneratorForm_Load);
			this.statusStrip1.ResumeLayout(false);
			this.statusStrip1.PerformLayout();
			this.p_Message.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
			this.gb_MessageChoice.ResumeLayout(false);
			this.gb_MessageChoice.PerformLayout();
			this.p_Connection.ResumeLayout(false);
			this.tc_ConnectOptons.ResumeLayout(false);
			this.tp_SendMessage.ResumeLayout(false);
			this.tp_SendMessage.PerformLayout();
			this.tp_Server.ResumeLayout(false);
			this.tp_Server.PerformLayout();
			this.gb_Options.ResumeLayout(false);
			this.gb_Options.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.nud_ClientTransactionBufferSize)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nud_PrefetchThreshold)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nud_DefaultTxnBatchSize)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nud_FaultTolerantReconnectTimeout)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nud_InitialConnectTimeout)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nud_MonitorInterval)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nud_PingInterval)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nud_PrefetchCount)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.tp_FactoryOptions.ResumeLayout(false);
			this.tp_FactoryOptions.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.nud_MaxLogSize)).EndInit();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
