/*
 * Manages a per-application licence: Init loads or creates the licence record, may contact a
 * licence server and show registration or information windows, and finally sets AllowUsing, while
 * Uninit adds the session's usage, saves and clears the state. All state lives in private fields;
 * SaveLicence writes it as a byte record (type, status, five uint counters at offsets 10 to 29,
 * start and last-update ticks at 30 and 38, machine bytes from 46) joined with user id, note and
 * licence version, and ReadLicenceFile reads it back. SyncWithServer reports the counters and
 * applies the server's result. CheckClock and CheckClockChanged react when the system clock is
 * more than two days behind the last saved time. Init must run before Uninit, CheckRunningTime or
 * any member that uses applicationName.
 */
using ValneVio.Testing;
using ValneVio.WPF.GUI;
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using Microsoft.VisualBasic;

namespace ValneVio.DRM
{
	/// <summary>
	/// Instance fields are used without locking, while warningWindowShown is static and so shared
	/// by every instance.
	/// </summary>
	public class Licence
	{
		#region Licence Information

		/// <summary>
		/// The numeric values are written as byte 1 of the saved record and mapped back by value in
		/// ReadLicenceFile, so renumbering them changes how existing files are read.
		/// </summary>
		public enum Type_ : int
		{
			None = 0,
			Unlimited = 1,
			TimeLimited = 2,
			Employed = 3
		}

		/// <summary>
		/// The numeric values are written as byte 2 of the saved record and matched by value in
		/// ReadLicenceFile.
		/// </summary>
		public enum Status_ : int
		{
			WaitForActivation = 0,
			Activated = 1,
			TimeExpired = 2,
			Suspended = 3
		}

		/// <summary>
		/// logIndent is raised and lowered by WriteLog according to a three-character prefix on
		/// each message; logSessionId is chosen on the first WriteLog call.
		/// </summary>
		private int logIndent = 0;
		private int logSessionId = 0;
		private Server server;
		private Type_ type = Type_.TimeLimited;
		private Status_ status = Status_.WaitForActivation;
		/// <summary>
		/// totalDays feeds HoursToEnd; remainingHours is recomputed from HoursToEnd before each
		/// save and sync; usedHours grows in CheckRunningTime; remainingRunnings drops by one per
		/// start in ConsumeRunning.
		/// </summary>
		private uint totalDays = 0;
		private uint totalRunnings = 0;
		private uint remainingHours = 0;
		private uint usedHours = 0;
		private uint remainingRunnings = 0;
		/// <summary>
		/// startTicks marks the beginning of the licence period; lastUpdateTicks is the latest
		/// clock value saved, which SaveLicence only moves forward and CheckClock compares with the
		/// current time.
		/// </summary>
		private long startTicks = 0;
		private long lastUpdateTicks = 0;
		private string licenceNote = string.Empty;
		private string licenceVersion = string.Empty;
		private string activationKey = string.Empty;
		private string applicationName = string.Empty;
		private string applicationVersion = string.Empty;
		private string company = string.Empty;
		private string contactEmail = string.Empty;
		/// <summary>
		/// Filled once by the ComputerInfo getter and reused afterwards; Uninit does not clear it.
		/// </summary>
		private byte[] computerInfo = null;
		private uint userId = 0;
		private bool allowUsing = bool.Parse("false");
		private bool connectedOnInternet = bool.Parse("true");
		/// <summary>
		/// Seconds left over under one hour between CheckRunningTime calls.
		/// </summary>
		private long runningSeconds = 0;
		private DateTime lastCheckTime = DateTime.Now;
		private bool closedByUser = bool.Parse("false");
		/// <summary>
		/// Sent to the server as 1 or 0; ReadLicenceFile and Uninit set it to false.
		/// </summary>
		private bool isNewStart = bool.Parse("true");
		/// <summary>
		/// Set by SyncWithServer as soon as a response with at least seven fields is parsed; the
		/// registration loop in Init keeps asking for a key until it is true.
		/// </summary>
		private bool serialKeyAccepted = bool.Parse("false");
		/// <summary>
		/// Set when the server renews the licence; CheckClock reads it to decide whether to suspend
		/// after a clock rollback. Nothing shown here resets it to false.
		/// </summary>
		private bool licenceRenewed = bool.Parse("false");
		/// <summary>
		/// Guard against re-entry, because CheckClock calls SyncWithServer and SyncWithServer can
		/// call CheckClock.
		/// </summary>
		private bool checkingClock = bool.Parse("false");
		/// <summary>
		/// Sent as the first field of every request, and the first field of a server response must
		/// equal it.
		/// </summary>
		private string libraryVersion = StringTable.aft(614183638);

		// Placeholder key; set the real 16-byte key before use.
		private static byte[] serialKeyCipherKey = new byte[16];

#pragma warning disable IDE1006 // Naming Styles
		/// <summary>
		/// Sets only two flags; the licence has no application, server or counters until Init runs.
		/// </summary>
		public Licence()
		{
			allowUsing = bool.Parse("false");
			connectedOnInternet = bool.Parse("true");
		}
#pragma warning restore IDE1006 // Naming Styles

		public string AppName
		{
			get
			{
				return applicationName;
			}
		}

		public uint UserID
		{
			get
			{
				return userId;
			}
		}

		public Type_ Type
		{
			get
			{
				return type;
			}
		}

		public Status_ Status
		{
			get
			{
				return status;
			}
		}

		public uint RemainingRunnings
		{
			get
			{
				return remainingRunnings;
			}
		}

		public string CompanyEmail
		{
			get
			{
				return contactEmail;
			}
		}

		/// <summary>
		/// Takes the smaller of calendar time left and usage time left. Example: totalDays 10 gives
		/// 240 hours; started 50 hours ago gives 190, usedHours 30 gives 210, so 190 is returned.
		/// Math.Abs makes a clock set before the start count as elapsed time too, and any result at
		/// or below zero becomes 0.
		/// </summary>
		public uint HoursToEnd
		{
			get
			{
				DateTime start = new DateTime(startTicks);

				long byTime = totalDays * 24;
				byTime -= Math.Abs(DateAndTime.DateDiff(DateInterval.Hour, start, DateTime.Now, FirstDayOfWeek.Saturday, FirstWeekOfYear.FirstFullWeek));

				long byUsage = (long)(totalDays * 24) - usedHours;

				long value = Math.Min(byTime, byUsage);

				if (value <= 0)
					return 0;

				return (uint)value;
			}
		}

		public uint DaysToEnd
		{
			get
			{
				// Rounds partial days up: 25 hours gives (25 + 23) / 24 = 2, 24 gives 1, and 0
				// gives 0.
				return (HoursToEnd + 23) / 24;
			}
		}

		/// <summary>
		/// Built from the characters of SystemInfo.GetSystemInfo(applicationName), one byte per
		/// character, and cached. Convert.ToByte(char) throws OverflowException for a character
		/// above 255.
		/// </summary>
		public byte[] ComputerInfo
		{
			get
			{
				if (computerInfo != null)
					return computerInfo;

				char[] sys = SystemInfo.GetSystemInfo(applicationName).ToArray();

				computerInfo = new byte[sys.Length];

				for (int i = 0; i < sys.Length; i++)
					computerInfo[i] = Convert.ToByte(sys[i]);

				return computerInfo;
			}
		}

		public bool AllowUsing
		{
			get
			{
				return allowUsing;
			}
		}

		public bool IsConnectedOnInternet
		{
			get
			{
				return connectedOnInternet;
			}
		}


		/// <summary>
		/// The licence file is named after the application alone; the serial key file uses the same
		/// name with a fixed prefix.
		/// </summary>
		private string LicenceFileName()
		{
			return applicationName;
		}

		private string SerialKeyFileName()
		{
			return StringTable.aft(614183650) + applicationName;
		}

		/// <summary>
		/// Encrypts the application name, encoded machine bytes, a fixed string and the activation
		/// key with serialKeyCipherKey. SyncWithServer requires field 7 of a renewal, suspension or
		/// reactivation response to equal this value, so a different machine or activation key
		/// yields a different result.
		/// </summary>
		private string ComputeCheckKey()
		{
			return AES.Encrypt(applicationName + StringConvert.ToAlphabet(ComputerInfo) + StringTable.aft(614183660) + activationKey, serialKeyCipherKey);
		}

		/// <summary>
		/// Checks in order: closed by the user, then suspended or expired status, then Unlimited
		/// and Employed pass without counters, while TimeLimited and None need HoursToEnd,
		/// remainingHours and remainingRunnings all above zero.
		/// </summary>
		private bool IsUsable()
		{
			if (closedByUser)
				return false;

			if (status == Status_.Suspended || status == Status_.TimeExpired)
				return false;

			if (type == Type_.Employed || type == Type_.Unlimited)
				return true;

			if (HoursToEnd == 0)
				return false;

			if (remainingHours == 0 || remainingRunnings == 0)
				return false;

			return true;
		}

		/// <summary>
		/// Resets state, reads the stored activation key, loads the licence, and then either runs
		/// the registration loop when there is no key or may show an information window for limited
		/// or suspended licences. AllowUsing is set at the end.
		/// </summary>
		public void Init(string appName, string appVersion, string companyName, string serverUrl, string companyEmail, string logSubPath)
		{
			Logger.SetSubPath(logSubPath);

			WriteLog(StringTable.aft(614183668));
			WriteLog(StringTable.aft(614183678) + libraryVersion);
			WriteLog(StringTable.aft(614183446) + SystemInfo.GetRawSystemInfo());

			// RedundantFile must be set up before SerialKeyFileName and LoadLicence touch any
			// file.
			RedundantFile.Init(appName, logSubPath);

			allowUsing = bool.Parse("false");

			company = companyName;
			contactEmail = companyEmail;
			lastCheckTime = DateTime.Now;
			runningSeconds = 0;
			isNewStart = bool.Parse("true");

			type = Type_.TimeLimited;
			status = Status_.WaitForActivation;

			totalDays = 0;
			totalRunnings = 0;
			remainingHours = 0;
			usedHours = 0;
			remainingRunnings = 0;
			// Default start times; ReadLicenceFile replaces them with the saved values when a
			// licence file is read.
			startTicks = DateTime.Now.Ticks;
			lastUpdateTicks = DateTime.Now.Ticks;

			server = new Server(serverUrl);

			// Assigned before SerialKeyFileName, ComputerInfo and LoadLicence run, because all of
			// them depend on it.
			applicationName = appName;
			applicationVersion = appVersion;

			activationKey = string.Empty;

			if (RedundantFile.Exists(SerialKeyFileName()))
			{
				WriteLog(RedundantFile.LastError);

				activationKey = RedundantFile.ReadFile(SerialKeyFileName());

				WriteLog(RedundantFile.LastError);
			}
			else
			{
				WriteLog(RedundantFile.LastError);
			}

			LoadLicence();

			if (activationKey == string.Empty)
			{
				ValneVio.WPF.GUI.SplashScreen.Hide();

				// Repeats until a key is accepted and the licence is usable; it also ends when the
				// user closes the window (return) or the window reports Register false (break).
				while (IsUsable() == false || activationKey == string.Empty)
				{
					RegistrationWindow registrationWindow = new RegistrationWindow();

					registrationWindow.Title = StringTable.aft(614183459) + appName;
					registrationWindow.Licence = this;

					registrationWindow.ShowDialog();

					if (registrationWindow.WasClosing)
					{
						WriteLog(StringTable.aft(614183480));

						closedByUser = true;

						WriteLog(StringTable.aft(614183493));

						// Returns before allowUsing is set, so it keeps the false value from the
						// start of Init, and closedByUser makes Uninit skip saving.
						return;
					}

					if (registrationWindow.Register == false)
					{
						break;
					}

					// RegisterSerialKey uses the current server and sets activationKey only when
					// the server confirms the key.
					RegisterSerialKey(registrationWindow.SerialKey);

					// A fresh Server is created for each attempt before its connection is checked.
					server = new Server(serverUrl);

					// Without a connection the key is discarded so the loop asks again.
					if (server.IsConnected == false)
					{
						activationKey = string.Empty;
						continue;
					}

					// With a non-empty key, LoadLicence tries SyncWithServer, which sets
					// serialKeyAccepted when the response parses.
					LoadLicence();

					if (serialKeyAccepted == false)
					{
						activationKey = string.Empty;
						continue;
					}

					startTicks = DateTime.Now.Ticks;
					lastUpdateTicks = DateTime.Now.Ticks;
				}

				// Also reached after the break, in which case whatever activationKey holds,
				// possibly empty, is stored.
				RedundantFile.MakeBackup(SerialKeyFileName(), activationKey);

				RedundantFile.WriteFile(SerialKeyFileName(), activationKey);
			}
			else if ((type != Type_.Employed && type != Type_.Unlimited) || status == Status_.Suspended)
			{
				ValneVio.WPF.GUI.SplashScreen.Hide();

				// The window can appear even for a usable licence. For example, 9 days left gives
				// DaysToEnd 9, which is 10 or less.
				if (IsUsable() == false || DaysToEnd <= 10 || remainingRunnings <= 20)
				{
					WriteLog(StringTable.aft(614183505));

					LogState();

					InfoWindow infoWindow = new InfoWindow();

					infoWindow.Title = StringTable.aft(614183518);
					infoWindow.Licence = this;

					infoWindow.ShowDialog();

					WriteLog(StringTable.aft(614183540));
				}
			}

			allowUsing = IsUsable();

			WriteLog(StringTable.aft(614183493));
		}

		/// <summary>
		/// Saves this session's usage, then clears licence state so another Init is needed.
		/// </summary>
		public void Uninit()
		{
			WriteLog(StringTable.aft(614183811));

			if (closedByUser)
			{
				WriteLog(StringTable.aft(614183825));
				WriteLog(StringTable.aft(614183832));

				return;
			}

			// Expired or suspended licences are not charged for usage and are not saved here.
			if (status != Status_.TimeExpired && status != Status_.Suspended)
			{
				CheckRunningTime();

				// runningSeconds is between 0 and 3599 after CheckRunningTime, so after this
				// increment it is nonzero and one more hour is counted. For example, 600 leftover
				// seconds become 601 and usedHours rises by one.
				runningSeconds++;

				if (runningSeconds != 0)
				{
					usedHours++;
				}

				WriteLog(StringTable.aft(614183844) + usedHours);

				SaveLicence(false);
			}
			WriteLog(StringTable.aft(614183832));

			isNewStart = false;

			type = Type_.None;
			status = Status_.WaitForActivation;

			totalDays = 0;
			totalRunnings = 0;
			remainingHours = 0;
			usedHours = 0;
			remainingRunnings = 0;
			startTicks = 0;
			lastUpdateTicks = 0;

			applicationName = string.Empty;
			company = string.Empty;
			// Set to null rather than empty; Init sets it back to empty before comparing it.
			activationKey = null;
		}

		public override string ToString()
		{
			string message = StringTable.aft(614183857) + applicationName + StringTable.aft(614183877) + type + StringTable.aft(614179324);

			if (licenceNote != string.Empty)
			{
				message += StringTable.aft(614183899) + licenceNote + StringTable.aft(614179324);
			}

			message += StringTable.aft(614183917) + status + StringTable.aft(614183930);

			// Only TimeLimited licences show counters; under 24 hours the hours are shown,
			// otherwise the rounded-up days.
			if (type == Type_.TimeLimited)
			{
				if (HoursToEnd < 24)
				{
					message += StringTable.aft(614183685) + HoursToEnd + StringTable.aft(614179324);
				}
				else
				{
					message += StringTable.aft(614183704) + DaysToEnd + StringTable.aft(614179324);
				}
				message += StringTable.aft(614183724) + usedHours + StringTable.aft(614179324);
				message += StringTable.aft(614183753) + remainingRunnings + StringTable.aft(614183930);
			}

			return message;
		}

		/// <summary>
		/// Moves elapsed wall-clock time into usedHours, unless the licence is expired or
		/// suspended.
		/// </summary>
		public void CheckRunningTime(bool warningWindowShowInDifferentThread = false)
		{
			if (status != Status_.TimeExpired && status != Status_.Suspended)
			{
				// For TimeLimited licences, repeats while the clock is more than two days behind
				// lastUpdateTicks and a blocking warning was shown on this thread. In threaded
				// mode CheckClockChanged returns false, so the loop ends at once.
				do { } while (type == Type_.TimeLimited && CheckClockChanged(warningWindowShowInDifferentThread));

				DateTime now = DateTime.Now;

				// Math.Abs counts a backward clock change as elapsed time as well.
				runningSeconds += Math.Abs(DateAndTime.DateDiff(DateInterval.Second, lastCheckTime, now, FirstDayOfWeek.Saturday, FirstWeekOfYear.FirstFullWeek));
				lastCheckTime = now;

				// Whole hours move to usedHours and the rest stays. Example: 3000 + 1300 = 4300
				// seconds adds 1 hour and leaves 700.
				usedHours += (uint)(runningSeconds / 3600);
				runningSeconds = (runningSeconds % 3600);
			}
		}

		/// <summary>
		/// Chooses the licence source: the saved file, the server, or a new trial. A running is
		/// consumed only when no successful server sync took place.
		/// </summary>
		private void LoadLicence()
		{
			WriteLog(StringTable.aft(614183778));

			// Cleared first so that, unless ReadLicenceFile or SyncWithServer sets a type, the
			// no-file path below starts a trial.
			type = Type_.None;

			if (RedundantFile.Exists(LicenceFileName()))
			{
				WriteLog(RedundantFile.LastError);

				WriteLog(StringTable.aft(614183795));

				// ReadLicenceFile may already have started a trial or suspended the licence; a
				// successful sync replaces that, and expiry is checked only after a sync.
				if (ReadLicenceFile(out ReadingResult readingResult) == false)
				{
					WriteLog(StringTable.aft(614183805) + readingResult);

					if (SyncWithServer() == true)
					{
						WriteLog(StringTable.aft(614184073));
						CheckExpiration();
						WriteLog(StringTable.aft(614184083));

						return;
					}

					WriteLog(StringTable.aft(614184083));

					return;
				}
				else
				{
					WriteLog(StringTable.aft(614184094) + readingResult);

					if (activationKey != string.Empty)
					{
						WriteLog(StringTable.aft(614184107));
						if (SyncWithServer() == true)
						{
							WriteLog(StringTable.aft(614184073));

							CheckExpiration();

							WriteLog(StringTable.aft(614184083));

							return;
						}
					}
					else
					{
						WriteLog(StringTable.aft(614184121));
					}

					// ConsumeRunning changes counters only in memory; the save below stores them.
					if (ConsumeRunning() == false)
					{
						WriteLog(StringTable.aft(614184135));

						WriteLog(StringTable.aft(614184083));
						return;
					}

					// Backups are made only for active TimeLimited licences read without a Fail
					// result. For example, remainingRunnings 26 (26 % 13 == 0) or remainingHours
					// 20 (20 % 19 == 1) triggers one.
					bool makingBackup =
						status == Status_.Activated &&
						type == Type_.TimeLimited &&
						readingResult != ReadingResult.Fail &&
						(remainingRunnings % 13 == 0 || remainingHours % 19 == 1);

					SaveLicence(makingBackup);

					WriteLog(StringTable.aft(614184083));
				}
			}
			else
			{
				WriteLog(RedundantFile.LastError);

				WriteLog(StringTable.aft(614184145));

				if (activationKey != string.Empty)
				{
					WriteLog(StringTable.aft(614184107));
					if (SyncWithServer() == true)
					{
						WriteLog(StringTable.aft(614184073));
						return;
					}
				}
				else
				{
					WriteLog(StringTable.aft(614184121));
				}

				// Reached without a file and without a successful sync, so type is TimeLimited
				// only if a server response set it.
				if (type == Type_.TimeLimited)
				{
					WriteLog(StringTable.aft(614184154));

					if (ConsumeRunning() == false)
					{
						WriteLog(StringTable.aft(614184135));

						WriteLog(StringTable.aft(614184083));
						return;
					}

					SaveLicence(false);

					WriteLog(StringTable.aft(614184083));
					return;
				}

				StartTrial();

				WriteLog(StringTable.aft(614184083));
			}
		}

		/// <summary>
		/// Marks an active TimeLimited licence as expired and saves it once its runs or hours reach
		/// zero.
		/// </summary>
		private void CheckExpiration()
		{
			if (type == Type_.TimeLimited && status == Status_.Activated)
			{
				if (remainingRunnings == 0 || HoursToEnd == 0)
				{
					WriteLog(StringTable.aft(614184166));

					status = Status_.TimeExpired;

					SaveLicence(false);
				}
			}
		}

		/// <summary>
		/// Returns false without changes for expired or suspended licences. Unlimited, Employed and
		/// None pass without using a run; for TimeLimited it refreshes remainingHours and then
		/// expires the licence or takes one run.
		/// </summary>
		private bool ConsumeRunning()
		{
			WriteLog(StringTable.aft(614184187));

			LogState();

			if (status == Status_.TimeExpired || status == Status_.Suspended)
			{
				WriteLog(StringTable.aft(614183944));
				WriteLog(StringTable.aft(614183962));

				return false;
			}

			if (type == Type_.TimeLimited)
			{
				WriteLog(StringTable.aft(614184154));

				//update
				remainingHours = HoursToEnd;

				//kt het lan su dung
				if (remainingRunnings == 0 || HoursToEnd == 0)
				{
					WriteLog(StringTable.aft(614183977));

					status = Status_.TimeExpired;

					LogState();
					SaveLicence(false);

					WriteLog(StringTable.aft(614183962));

					return false;
				}

				// This decrement is only in memory; callers save it.
				remainingRunnings--;
			}

			LogState();

			WriteLog(StringTable.aft(614183962));

			return true;
		}

		/// <summary>
		/// Returns true when the server's answer was applied and saved, including answers that
		/// suspend the licence; it returns false on no connection, no response, a malformed
		/// response, a version mismatch, a thrown exception or a result code it does not handle.
		/// </summary>
		private bool SyncWithServer()
		{
			try
			{
				WriteLog(StringTable.aft(614183994));

				LogState();

				if (server.IsConnected == false)
				{
					WriteLog(StringTable.aft(614184010));
					WriteLog(StringTable.aft(614184022));

					return false;
				}

				//Update
				uint runningsLeft = remainingRunnings;
				// Reports one run fewer than held, without going below zero: 5 is sent as 4, 0 as
				// 0.
				if (runningsLeft != 0)
					runningsLeft -= 1;
				remainingHours = HoursToEnd;
				// The order of the fields is the request format the server parses: version, key,
				// remaining hours, used hours, runs, new-start flag, machine, start, now, last
				// update, application name and version.
				string data = libraryVersion + StringTable.aft(614184036) + activationKey
							+ StringTable.aft(614183180) + remainingHours
							+ StringTable.aft(614183180) + usedHours
							+ StringTable.aft(614183180) + runningsLeft
							+ StringTable.aft(614183180) + (isNewStart ? 1 : 0)
							+ StringTable.aft(614183180) + StringConvert.ToAlphabet(ComputerInfo)
							+ StringTable.aft(614183180) + new DateTime(startTicks).ToString()
							+ StringTable.aft(614183180) + DateTime.Now.ToString()
							+ StringTable.aft(614183180) + new DateTime(lastUpdateTicks).ToString()
							+ StringTable.aft(614183180) + applicationName
							+ StringTable.aft(614183180) + applicationVersion;

				string response = server.Send(out string info, data);

				if (info != string.Empty)
				{
					WriteLog(info);
				}

				connectedOnInternet = true;

				// An empty response is treated as no internet connection.
				if (response == string.Empty)
				{
					connectedOnInternet = false;

					WriteLog(StringTable.aft(614184053));

					WriteLog(StringTable.aft(614184323));
					return false;
				}

				string[] param = response.Split(';');

				if (param.Length == 0)
				{
					WriteLog(StringTable.aft(614184337));

					WriteLog(StringTable.aft(614184323));
					return false;
				}

				// A response with one field is shown to the user as an error text.
				if (param.Length == 1)
				{
					WriteLog(StringTable.aft(614184351) + response);

					MessageBox.Show(response, string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);

					return false;
				}

				if (param[0] != libraryVersion)
				{
					WriteLog(StringTable.aft(614184367) + libraryVersion);

					WriteLog(StringTable.aft(614184323));
					return false;
				}

				// Fields 0 to 6 are version, type, status, result code, user id, note and licence
				// version. A non-numeric user id throws FormatException, which the catch turns
				// into false.
				if (param.Length < 7)
				{
					WriteLog(StringTable.aft(614184376));

					WriteLog(StringTable.aft(614184323));
					return false;
				}

				Type_ newType = Type_.None;
				Status_ newStatus = Status_.WaitForActivation;

				// Unknown type or status texts leave None and WaitForActivation.
				string typeText = param[1];
				if (typeText == StringTable.aft(614184391))
					newType = Type_.Unlimited;
				else if (typeText == StringTable.aft(614184407))
					newType = Type_.Employed;
				else if (typeText == StringTable.aft(614184422))
					newType = Type_.TimeLimited;

				string statusText = param[2];
				if (statusText == StringTable.aft(614184443))
					newStatus = Status_.WaitForActivation;
				else if (statusText == StringTable.aft(614184213))
					newStatus = Status_.Activated;
				else if (statusText == StringTable.aft(614184229))
					newStatus = Status_.TimeExpired;
				else if (statusText == StringTable.aft(614184246))
					newStatus = Status_.Suspended;

				string result = param[3];
				userId = uint.Parse(param[4]);
				licenceNote = param[5];
				licenceVersion = param[6];

				serialKeyAccepted = true;

				// For every result code except the one handled by the merge branch below, the
				// server's type and status replace the local ones, even if the code is not handled
				// later.
				if (result == StringTable.aft(614184262))
				{
					status = newStatus;
				}

				if (result != StringTable.aft(614184279))
				{
					status = newStatus;
					type = newType;
				}

				// Merge branch: it goes on only while the local status is Activated, and with
				// fewer than 12 fields it suspends the licence but still reports success.
				if (result == StringTable.aft(614184279))
				{
					WriteLog(StringTable.aft(614184288));

					if (status == Status_.WaitForActivation || status == Status_.TimeExpired || status == Status_.Suspended)
					{
						LogState();

						WriteLog(StringTable.aft(614184323));
						return false;
					}

					if (param.Length < 12)
					{
						status = Status_.Suspended;

						LogState();

						SaveLicence(false); //update

						WriteLog(StringTable.aft(614184323));

						return true;
					}

					// Keeps the stricter value of each counter. For example, local
					// remainingRunnings 12 and server 10 give 10, and local usedHours 40 and
					// server 35 give 40.
					totalDays = Math.Min(totalDays, uint.Parse(param[7]));
					totalRunnings = Math.Min(totalRunnings, uint.Parse(param[8]));
					remainingHours = Math.Min(remainingHours, uint.Parse(param[9]));
					usedHours = Math.Max(usedHours, uint.Parse(param[10]));
					remainingRunnings = Math.Min(remainingRunnings, uint.Parse(param[11]));

					SaveLicence(false); //update

					WriteLog(StringTable.aft(614184323));

					return true;
				}

				// Renewal branch: it needs 13 fields and a check key equal to ComputeCheckKey,
				// otherwise the licence is suspended. On success it restarts the period at now,
				// takes the server's counters, sets licenceRenewed and saves with a backup.
				if (result == StringTable.aft(614184262))
				{
					WriteLog(StringTable.aft(614184313));

					if (param.Length < 13)
					{
						WriteLog(StringTable.aft(614184589));

						status = Status_.Suspended;

						LogState();

						SaveLicence(false); //update

						WriteLog(StringTable.aft(614184323));

						return true;
					}

					string checkKey = param[7];

					if (checkKey != ComputeCheckKey())
					{
						WriteLog(StringTable.aft(614184603));

						status = Status_.Suspended;

						LogState();

						SaveLicence(false); //update

						WriteLog(StringTable.aft(614184616));

						return true;
					}

					startTicks = DateTime.Now.Ticks;
					lastUpdateTicks = DateTime.Now.Ticks;

					totalDays = uint.Parse(param[8]);
					totalRunnings = uint.Parse(param[9]);
					remainingHours = uint.Parse(param[10]);
					usedHours = uint.Parse(param[11]);
					remainingRunnings = uint.Parse(param[12]);

					status = Status_.Activated;

					licenceRenewed = true;

					LogState();

					SaveLicence(true);

					WriteLog(StringTable.aft(614184323));

					return true;
				}

				// This result code takes the server's counters but leaves the licence suspended; a
				// missing field or a check key mismatch also ends suspended.
				if (result == StringTable.aft(614184630))
				{
					WriteLog(StringTable.aft(614184644));

					if (param.Length < 13)
					{
						WriteLog(StringTable.aft(614184589));

						status = Status_.Suspended;

						LogState();

						SaveLicence(false); //update

						WriteLog(StringTable.aft(614184323));

						return true;
					}

					string checkKey = param[7];

					if (checkKey != ComputeCheckKey())
					{
						WriteLog(StringTable.aft(614184665));

						status = Status_.Suspended;

						LogState();

						SaveLicence(false); //update

						WriteLog(StringTable.aft(614184323));

						return true;
					}

					status = Status_.Suspended;

					totalDays = uint.Parse(param[8]);
					totalRunnings = uint.Parse(param[9]);
					remainingHours = uint.Parse(param[10]);
					usedHours = uint.Parse(param[11]);
					remainingRunnings = uint.Parse(param[12]);

					LogState();

					SaveLicence(false);

					WriteLog(StringTable.aft(614184323));

					return true;
				}

				// Like renewal, but a detected clock rollback aborts it first, and startTicks is
				// kept so the period is not restarted.
				if (result == StringTable.aft(614184678))
				{
					WriteLog(StringTable.aft(614184692));

					if (CheckClock() == false)
					{
						return false;
					}

					if (param.Length < 13)
					{
						WriteLog(StringTable.aft(614184589));

						status = Status_.Suspended;

						LogState();

						SaveLicence(false); //update

						WriteLog(StringTable.aft(614184323));

						return true;
					}

					string checkKey = param[7];

					if (checkKey != ComputeCheckKey())
					{
						WriteLog(StringTable.aft(614184603));

						status = Status_.Suspended;

						LogState();

						SaveLicence(false); //update

						WriteLog(StringTable.aft(614184323));

						return true;
					}

					status = Status_.Activated;

					totalDays = uint.Parse(param[8]);
					totalRunnings = uint.Parse(param[9]);
					remainingHours = uint.Parse(param[10]);
					usedHours = uint.Parse(param[11]);
					remainingRunnings = uint.Parse(param[12]);

					licenceRenewed = true;

					LogState();

					SaveLicence(true);

					WriteLog(StringTable.aft(614184323));

					return true;
				}
			}
			catch (System.Exception ex)
			{
				WriteLog(StringTable.aft(614184457) + ex);
			}

			LogState();
			WriteLog(StringTable.aft(614184323));
			return false;
		}

		/// <summary>
		/// Starts a trial of 10 days (240 remaining hours) and 30 runs. startTicks is not changed,
		/// so HoursToEnd counts from whatever start time is currently held.
		/// </summary>
		private void StartTrial()
		{
			WriteLog(StringTable.aft(614184479));

			status = Status_.Activated;

			type = Type_.TimeLimited;

			totalDays = 10;
			totalRunnings = 30;
			remainingHours = totalDays * 24;
			usedHours = 0;
			remainingRunnings = totalRunnings;

			SaveLicence(false); //update

			WriteLog(StringTable.aft(614184492));
		}

		/// <summary>
		/// Fills fields from the saved record and returns true only when the record can be trusted
		/// as read. A false result may come with a trial already started or the licence suspended
		/// and saved, and ret reports RedundantFile's reading result, or Fail on an exception.
		/// </summary>
		private bool ReadLicenceFile(out ReadingResult ret)
		{
			WriteLog(StringTable.aft(614184507));

			LogState();

			try
			{
				isNewStart = false;

				WriteLog(StringTable.aft(614184523));

				string readStr = RedundantFile.ReadFile(LicenceFileName(), out ret);

				WriteLog(RedundantFile.LastError);
				WriteLog(StringTable.aft(614184530) + readStr.Length);

				WriteLog(StringTable.aft(614184542));

				string[] param = readStr.Split(';');

				WriteLog(StringTable.aft(614184553));
				WriteLog(StringTable.aft(614184560) + param.Length);

				// The record must be exactly the four parts SaveLicence writes: encoded bytes,
				// user id, note and licence version.
				if (param.Length != 4)
				{
					WriteLog(StringTable.aft(614184572));

					status = Status_.Suspended;

					LogState();

					SaveLicence(false);

					WriteLog(StringTable.aft(614184842));
					return false;
				}

				WriteLog(StringTable.aft(614184856));

				byte[] bytes = StringConvert.FromAlphabet(param[0]);

				WriteLog(StringTable.aft(614184867));

				userId = uint.Parse(param[1]);
				licenceNote = param[2];
				licenceVersion = param[3];

				if (bytes.Length == 0)
				{
					WriteLog(StringTable.aft(614184874));

					status = Status_.Suspended;
					LogState();
					SaveLicence(false);

					WriteLog(StringTable.aft(614184842));
					return false;
				}

				// SaveLicence writes '1' into byte 0; any other first byte restarts the trial.
				if (bytes[0] != '1')
				{
					WriteLog(StringTable.aft(614184889));

					StartTrial();
					LogState();

					WriteLog(StringTable.aft(614184842));
					return false;
				}

				WriteLog(StringTable.aft(614184905));

				// Unrecognised type or status bytes leave the values already held.
				if (bytes[1] == 2)
				{
					type = Type_.TimeLimited;
				}
				else if (bytes[1] == 1)
				{
					type = Type_.Unlimited;
				}
				else if (bytes[1] == 3)
				{
					type = Type_.Employed;
				}

				if (bytes[2] == 0)
				{
					status = Status_.WaitForActivation;
				}
				else if (bytes[2] == 1)
				{
					status = Status_.Activated;
				}
				else if (bytes[2] == 3)
				{
					status = Status_.Suspended;
				}
				else if (bytes[2] == 2)
				{
					status = Status_.TimeExpired;
				}

				// Offsets match SaveLicence. A record too short for them throws, and the catch
				// saves the current state and reports Fail.
				totalDays = BitConverter.ToUInt32(bytes, 10);
				totalRunnings = BitConverter.ToUInt32(bytes, 14);
				remainingHours = BitConverter.ToUInt32(bytes, 18);
				usedHours = BitConverter.ToUInt32(bytes, 22);
				remainingRunnings = BitConverter.ToUInt32(bytes, 26);

				byte[] ticksArr0 = new byte[8];

				for (int i = 0; i < 8; i++)
				{
					ticksArr0[i] = bytes[i + 30];
				}

				byte[] ticksArr1 = new byte[8];

				for (int i = 0; i < 8; i++)
				{
					ticksArr1[i] = bytes[i + 38];
				}

				WriteLog(StringTable.aft(614184912));

				startTicks = BitConverter.ToInt64(ticksArr0, 0);
				lastUpdateTicks = BitConverter.ToInt64(ticksArr1, 0);

				// Unlimited and Employed licences skip the clock and machine checks.
				if ((type == Type_.Unlimited || type == Type_.Employed))
				{
					WriteLog(StringTable.aft(614184923));

					LogState();

					WriteLog(StringTable.aft(614184842));
					return true;
				}

				WriteLog(StringTable.aft(614184938));

				if (status == Status_.Suspended || status == Status_.TimeExpired)
				{
					WriteLog(StringTable.aft(614184949));

					LogState();

					WriteLog(StringTable.aft(614184842));
					return true;
				}

				WriteLog(StringTable.aft(614184711));

				// A detected rollback may already have suspended and saved the licence inside
				// CheckClock.
				if (CheckClock() == false)
				{
					return false;
				}

				WriteLog(StringTable.aft(614184718));

				bool valid = true;
				// Compares the bytes at even positions 0, 2, 4 and so on of the current machine
				// data with the stored copy starting at offset 46.
				for (int i = 0; i < ComputerInfo.Length; i += 2)
				{
					if (ComputerInfo[i] != bytes[46 + i])
					{
						valid = false;
						break;
					}
				}

				WriteLog(StringTable.aft(614184728));

				// On a machine mismatch the stored bytes are logged and a new trial replaces the
				// record.
				if (valid == false)
				{
					WriteLog(StringTable.aft(614184738));

					WriteLog(StringTable.aft(614184750) + ComputerInfo.Length);

					WriteLog(StringTable.aft(614184765));
					for (int i = 0; i < ComputerInfo.Length; i++)
					{
						WriteLog(((int)bytes[46 + i]).ToString());
					}

					LogState();

					StartTrial();

					WriteLog(StringTable.aft(614184842));
					return false;
				}

				WriteLog(StringTable.aft(614184775));

				LogState();

				WriteLog(StringTable.aft(614184842));
				return true;
			}
			catch (System.Exception ex)
			{
				WriteLog(StringTable.aft(614184785) + ex);

				LogState();

				SaveLicence(false); //update

				WriteLog(StringTable.aft(614184842));

				ret = ReadingResult.Fail;

				return false;
			}
		}

		/// <summary>
		/// Returns false when the clock is 48 or more hours behind the last saved update. It then
		/// asks the server and suspends the licence unless it has been renewed.
		/// </summary>
		private bool CheckClock()
		{
			if (checkingClock)
				return true;

			checkingClock = true;

			WriteLog(StringTable.aft(614184807));

			// Blocks while CheckClockChanged keeps showing its warning, that is, until the clock
			// is corrected.
			do { } while (CheckClockChanged(false));

			DateTime lastUpdateTime = new DateTime(lastUpdateTicks);
			long hoursDiff = DateAndTime.DateDiff(DateInterval.Hour, lastUpdateTime, DateTime.Now, FirstDayOfWeek.Saturday, FirstWeekOfYear.FirstFullWeek);

			WriteLog(StringTable.aft(614184823));

			WriteLog(StringTable.aft(614185088) + lastUpdateTime);
			WriteLog(StringTable.aft(614185101) + DateTime.Now);
			WriteLog(StringTable.aft(614185113) + hoursDiff);

			// Example: last update at noon on the 5th and now 11:00 on the 3rd give -49 hours,
			// which triggers the rollback handling.
			if (hoursDiff <= -2 * 24)
			{
				WriteLog(StringTable.aft(614185124));
				LogState();
				SyncWithServer();

				if (licenceRenewed == false)
				{
					WriteLog(StringTable.aft(614185140));

					status = Status_.Suspended;

					SaveLicence(false);
				}

				WriteLog(StringTable.aft(614185150));

				checkingClock = false;

				return false;
			}

			WriteLog(StringTable.aft(614185150));

			checkingClock = false;

			return true;
		}

		/// <summary>
		/// Writes the licence record and, when asked, a backup with the same content. Exceptions
		/// are logged and not passed to the caller.
		/// </summary>
		private void SaveLicence(bool makingBackup)
		{
			WriteLog(StringTable.aft(614185164) + makingBackup.ToString());

			try
			{
				// Byte 3 is never assigned, so it stays zero in the new array.
				byte[] bytes = new byte[46 + ComputerInfo.Length];

				WriteLog(StringTable.aft(614185180));

				bytes[0] = (byte)'1';
				bytes[1] = (byte)type;
				bytes[2] = (byte)status;

				bytes[4] = 0;
				bytes[5] = 0;
				bytes[6] = 0;
				bytes[7] = 0;
				bytes[8] = 0;
				bytes[9] = 0;

				Array.Copy(BitConverter.GetBytes(totalDays), 0, bytes, 10, 4);
				Array.Copy(BitConverter.GetBytes(totalRunnings), 0, bytes, 14, 4);
				Array.Copy(BitConverter.GetBytes(usedHours), 0, bytes, 22, 4);
				Array.Copy(BitConverter.GetBytes(remainingRunnings), 0, bytes, 26, 4);

				WriteLog(StringTable.aft(614185191));

				byte[] arr0 = BitConverter.GetBytes(startTicks);

				for (int i = 0; i < arr0.Length; i++)
				{
					bytes[i + 30] = arr0[i];
				}

				DateTime lastUpdateTime = new DateTime(lastUpdateTicks);
				long secondsDiff = DateAndTime.DateDiff(DateInterval.Second, lastUpdateTime, DateTime.Now, FirstDayOfWeek.Saturday, FirstWeekOfYear.FirstFullWeek);

				WriteLog(StringTable.aft(614185198));

				WriteLog(StringTable.aft(614185088) + lastUpdateTime);
				WriteLog(StringTable.aft(614185101) + DateTime.Now);
				WriteLog(StringTable.aft(614185113) + secondsDiff);

				// Moving lastUpdateTicks only forward keeps a backward clock from lowering the
				// time CheckClock compares against.
				if (secondsDiff > 0)
				{
					WriteLog(StringTable.aft(614185209));

					lastUpdateTicks = DateTime.Now.Ticks;
				}

				WriteLog(StringTable.aft(614184964));
				byte[] arr1 = BitConverter.GetBytes(lastUpdateTicks);

				for (int i = 0; i < arr1.Length; i++)
				{
					bytes[i + 38] = arr1[i];
				}

				WriteLog(StringTable.aft(614184975));

				for (int i = 0; i < ComputerInfo.Length; i++)
				{
					bytes[46 + i] = ComputerInfo[i];
				}

				WriteLog(StringTable.aft(614184982));

				// remainingHours is recomputed just before it is written, which also updates the
				// field in memory.
				remainingHours = HoursToEnd;

				Array.Copy(BitConverter.GetBytes(remainingHours), 0, bytes, 18, 4);

				if (makingBackup == true)
					RedundantFile.MakeBackup(LicenceFileName(), StringConvert.ToAlphabet(bytes) + StringTable.aft(614183180) + userId + StringTable.aft(614183180) + licenceNote + StringTable.aft(614183180) + licenceVersion);

				RedundantFile.WriteFile(LicenceFileName(), StringConvert.ToAlphabet(bytes) + StringTable.aft(614183180) + userId + StringTable.aft(614183180) + licenceNote + StringTable.aft(614183180) + licenceVersion);

				WriteLog(StringTable.aft(614184993));
			}
			catch (System.Exception ex)
			{
				WriteLog(StringTable.aft(614185000) + ex);
			}

			LogState();

			WriteLog(StringTable.aft(614185022));
		}

		/// <summary>
		/// Decrypts the serial key with serialKeyCipherKey, extracts the activation key and has the
		/// server confirm it; only a confirmed key is stored in activationKey.
		/// </summary>
		private void RegisterSerialKey(string serialKey)
		{
			WriteLog(StringTable.aft(614185036));

			string response = StringTable.aft(614185054);
			connectedOnInternet = false;

			string _serialKey = AES.Decrypt(serialKey, serialKeyCipherKey);

			response = StringTable.aft(614185068) + response;

			// A key that does not decrypt is rejected; the server is contacted only to choose
			// which error message to show.
			if (_serialKey == string.Empty)
			{
				WriteLog(StringTable.aft(614185084));

				response = StringTable.aft(614185354) + response;

				if (server.Send(out string _response, out string info, libraryVersion + StringTable.aft(614185365)))
				{
					WriteLog(StringTable.aft(614185379));

					connectedOnInternet = true;
					if (info != string.Empty)
					{
						WriteLog(info);
					}

					MessageBox.Show(response + StringTable.aft(614185392), string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
				}
				else
				{
					MessageBox.Show(StringTable.aft(614185406), string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);

					if (info != string.Empty)
					{
						WriteLog(info);
					}
				}

				WriteLog(StringTable.aft(614185446));

				return;
			}

			response = StringTable.aft(614185354) + response;

			string k = string.Empty;
			// Collects the characters after the last underscore, scanning down to index 1.
			// "ABC_123" gives "123", and without an underscore all but the first character are
			// taken: "XYZ" gives "YZ".
			for (int i = _serialKey.Length - 1; i != 0 && _serialKey[i] != '_'; i--)
			{
				k = _serialKey[i] + k;
			}

			string info2;
			var response2 = server.Send(out info2, libraryVersion + StringTable.aft(614185365) + k);

			if (info2 != string.Empty)
			{
				WriteLog(info2);
			}

			// Only a reply equal to the fixed confirmation text accepts the key; any other reply
			// shows an error and leaves activationKey as it was.
			if (response2 == StringTable.aft(614185462))
			{
				WriteLog(StringTable.aft(614185218) + response2 + StringTable.aft(614171447));

				connectedOnInternet = true;

				activationKey = k;
			}
			else
			{
				MessageBox.Show(response + StringTable.aft(614185392), string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
			}

			WriteLog(StringTable.aft(614185446));
		}

		private void LogState()
		{
			WriteLog(StringTable.aft(614185234) + type);
			WriteLog(StringTable.aft(614185244) + status);
			WriteLog(StringTable.aft(614185088) + totalDays);
			WriteLog(StringTable.aft(614185254) + totalRunnings);
			WriteLog(StringTable.aft(614185266) + remainingHours);
			WriteLog(StringTable.aft(614185279) + usedHours);
			WriteLog(StringTable.aft(614185291) + remainingRunnings);
			WriteLog(StringTable.aft(614185300) + new DateTime(startTicks));
			WriteLog(StringTable.aft(614185313) + new DateTime(lastUpdateTicks));
		}

		/// <summary>
		/// Runs on the thread started by CheckClockChanged and clears the static flag once the user
		/// closes the box, so a later warning can be shown.
		/// </summary>
		private void ShowClockWarningWindow()
		{
			MessageBox.Show(
				StringTable.aft(614185325) + StringTable.aft(614185648) + new DateTime(lastUpdateTicks).ToString() + StringTable.aft(614185677) +
				StringTable.aft(614185711),
				StringTable.aft(614185515),
				MessageBoxButton.OK, MessageBoxImage.Warning);
			warningWindowShown = false;
		}

		/// <summary>
		/// Returns true only when lastUpdateTicks is more than two days (172800 seconds) ahead of
		/// now and the warning was shown modally on this thread, which makes callers loop until the
		/// clock is fixed. In threaded mode it starts at most one warning thread at a time, waits
		/// one second and returns false.
		/// </summary>
		private bool CheckClockChanged(bool warningWindowShowInDifferentThread)
		{
			DateTime now = DateTime.Now;

			if (lastUpdateTicks > now.Ticks && DateAndTime.DateDiff(DateInterval.Second, now, new DateTime(lastUpdateTicks), FirstDayOfWeek.Saturday, FirstWeekOfYear.FirstFullWeek) > 2 * 24 * 60 * 60)
			{
				string message = string.Empty;

				message +=
					StringTable.aft(614185529);

				message += StringTable.aft(614185566);

				message += StringTable.aft(614185648) + new DateTime(lastUpdateTicks).ToString() + StringTable.aft(614185677);

				message +=
					StringTable.aft(614185711);

				if (warningWindowShowInDifferentThread == false)
				{
					MessageBox.Show(message, StringTable.aft(614185515), MessageBoxButton.OK, MessageBoxImage.Warning);
				}
				else
				{
					if (warningWindowShown)
						return false;

					warningWindowShown = true;

					Thread thread = new Thread(ShowClockWarningWindow);

					thread.Start();

					Thread.Sleep(1000);

					return false;
				}

				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Static, so one open clock warning stops warning threads from every Licence instance.
		/// </summary>
		private static bool warningWindowShown = false;

		/// <summary>
		/// Each entry is indented by nesting level, encrypted on its own and prefixed with the
		/// session number. The session number comes from Random.Next(1, 99) and lies between 1 and
		/// 98.
		/// </summary>
		private void WriteLog(string data)
		{
			if (logSessionId == 0)
			{
				System.Random random = new System.Random();

				logSessionId = random.Next(1, 99);
			}

			bool hold = false;

			// One prefix raises the indent only after its own line is written, and the other
			// lowers it before writing, so opening and closing lines line up.
			if (data.Length >= 3)
			{
				if (data.Substring(0, 3) == StringTable.aft(614185861))
					hold = true;
				else if (data.Substring(0, 3) == StringTable.aft(614185871))
					logIndent--;
			}

			for (int i = 0; i < logIndent; i++)
			{
				data = StringTable.aft(614185881) + data;
			}

			// Placeholder key; set the real 16-byte key before use.
			byte[] logKey = new byte[16];

			data = logSessionId + StringTable.aft(614185889) + AES.Encrypt(data, logKey);

			Logger.Log(StringTable.aft(614185897), data + StringTable.aft(614179324));

			if (hold)
			{
				logIndent++;
			}
		}
	}
#endregion
}
