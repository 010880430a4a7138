/*
 * Runs the game inside Session objects and checks account, save and cloud behaviour through log
 * lines, game singletons and the JSON record in each session's data folder. Play and Player bring
 * a session to an initialized main scene. Server, Dashboard and UserData read and rewrite that
 * record, either between starts or while a session is running. Tests that span two starts keep the
 * first session's DataPath, dispose that session, optionally edit the record, and then open a new
 * Session on the same path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Quavarel;
using Quavarel.Managers;
using Quavarel.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Catastrophe.Tests
{
	/// <summary>Account, save and cloud. The PlayFab stand-in's record (playfab-standin.json) plays the
	/// studio's dashboard: a test writes a ban, a login-report command or user data there between two starts.</summary>
	public class AccountTests
	{
		/// <summary>
		/// An empty IEventListener, needed only as the listener argument of
		/// KoEvents.RegisterEventListener; the lambda passed with it does the counting.
		/// </summary>
		class Listener : IEventListener { }

		static void Play(Session session)
		{
			// Exists is tested before Get, so the predicate never reads a missing singleton; the
			// test fails if the main scene isn't initialized within the limit of 20.
			Assert.True(session.WaitFor(() => SceneManager.GetActiveScene().name == "main" && MainGameBehaviour.Exists && MainGameBehaviour.Get.IsInitialized, 20));
		}

		/// <summary>The data folder of a player who has played once (an account on the server, a local save).</summary>
		static string Player()
		{
			using (Session session = new Session())
			{
				Play(session);
				// The return is inside the using block, so the session is disposed before the
				// caller receives the path and can edit the record or start a second Session on
				// it.
				return session.DataPath;
			}
		}

		/// <summary>A text field of a form, as the form's prefab would hold it, with what the player typed.</summary>
		static UnityEngine.UI.InputField Field(string text)
		{
			UnityEngine.UI.InputField field = new GameObject("Field").AddComponent<UnityEngine.UI.InputField>();
			// A Text object is attached as textComponent before the text is set, matching how a
			// field in a prefab is wired.
			field.textComponent = new GameObject("Text").AddComponent<UnityEngine.UI.Text>();
			field.text = text;
			return field;
		}

		static JObject Server(string dataPath)
		{
			// The file is read afresh on every call, so polling inside WaitFor sees writes the
			// game makes while it runs.
			return JObject.Parse(File.ReadAllText(Path.Combine(dataPath, "playfab-standin.json")));
		}

		static void Dashboard(string dataPath, Action<JObject> change)
		{
			// This is a read-modify-write: change mutates the parsed JObject in place, and the
			// whole record is then written back over the file.
			JObject record = Server(dataPath);
			change(record);
			File.WriteAllText(Path.Combine(dataPath, "playfab-standin.json"), record.ToString());
		}

		static string UserData(string dataPath, string key)
		{
			// The ?. operator makes a missing key yield null instead of throwing, so callers can
			// poll until a key appears; a missing UserData object is not guarded.
			return (string)Server(dataPath)["UserData"][key]?["Value"];
		}

		[Fact]
		public void TheGameSavesWhenItQuitsAndTheNextStartLoadsThatSave()
		{
			string dataPath;
			int location;
			double waves;
			using (Session session = new Session())
			{
				Play(session);
				// Waiting for at least one completed wave gives the save some progress beyond a
				// fresh start, so the comparison after the restart means something.
				Assert.True(session.WaitFor(() => KoStatManager.Get.GetStat("Location", MainGame.WAVES_COMPLETED_STAT) >= 1, 20));
				location = PlayerInfo.Get.location;
				waves = KoStatManager.Get.GetStat("Location", MainGame.WAVES_COMPLETED_STAT);
				dataPath = session.DataPath;
			}
			using (Session session = new Session(dataPath))
			{
				// This waits for DataLoaded rather than calling Play, because only the loaded
				// values are compared.
				Assert.True(session.WaitFor(() => CatSerializationManager.Exists && CatSerializationManager.Get.DataLoaded, 10));
				Assert.Contains(session.Log, line => line.EndsWith("Load: Using local save"));
				Assert.Equal(location, PlayerInfo.Get.location);
				Assert.Equal(waves, KoStatManager.Get.GetStat("Location", MainGame.WAVES_COMPLETED_STAT));
			}
		}

		[Fact]
		public void ASaveChangedOnDiskBehindTheGameIsCaughtAndWrittenAgain()
		{
			using (Session session = new Session())
			{
				Play(session);
				session.Game.Wait(1);
				List<int> failedAttempts = new List<int>();
				// The listener is registered before Save Now, so the failure event raised by that
				// save is counted.
				KoEvents.RegisterEventListener(KoSerializationManager.SAVE_VALIDATION_FAILED, new Listener(),
					epi => failedAttempts.Add(epi.GetParameter<int>(KoSerializationManager.EVENT_KEY_ATTEMPT_NUMBER)));
				string path = CatSerializationManager.Get.SavePath();

				session.Debug("Save Now");
				// The save file is overwritten right after the debug save, so the content on disk
				// no longer matches what the game wrote.
				File.WriteAllText(path, "not a save");

				Assert.True(session.WaitFor(() => failedAttempts.Count == 1 && File.ReadAllText(path) != "not a save", 4));
				// The first failure reports attempt number 0.
				Assert.Equal(0, failedAttempts[0]);
				Assert.True(session.WaitFor(() => CatSerializationManager.Get.ResaveAttempts == 0, 4));
				// ResaveAttempts falling back to 0 while the list still holds a single entry shows
				// that the rewrite succeeded without a second failure.
				Assert.Single(failedAttempts);
			}
		}

		[Fact]
		public void TheFirstSaveReachesTheCloudAndTheNextOneWaitsForTheCloudDelay()
		{
			using (Session session = new Session())
			{
				Play(session);
				// The Currencies key appearing in UserData marks the first cloud push.
				Assert.True(session.WaitFor(() => UserData(session.DataPath, "Currencies") != null, 3));
				string group = CatCryptography.Get.Decryptor.Decrypt(UserData(session.DataPath, "other"));
				// The "other" value is decrypted, unzipped, and then parsed as a string-to-string
				// map, which is why location is compared as a string.
				Dictionary<string, string> cloud = JsonConvert.DeserializeObject<Dictionary<string, string>>(KoTextTools.Unzip(group));
				Assert.Equal(PlayerInfo.Get.location.ToString(), cloud["location"]);
				Assert.Equal(PlayerInfo.Get.HardCurrency, (double)JObject.Parse(UserData(session.DataPath, "Currencies"))["Hard"]);

				string pushed = UserData(session.DataPath, "saveNumber");
				session.Debug("Save Now");
				session.Game.Wait(1);
				// The local save number has moved past the pushed one while the record still holds
				// the pushed number, so the second save did not reach the cloud.
				Assert.True(CatSerializationManager.Get.LastSaveNumber > int.Parse(pushed));
				Assert.Equal(pushed, UserData(session.DataPath, "saveNumber"));
			}
		}

		[Fact]
		public void ABannedPlayerPlaysOfflineUntilTheBanIsLiftedThenTheGameLooksForACloudSave()
		{
			string dataPath = Player();
			// The ban is written before the second start, so the login made at startup is refused.
			Dashboard(dataPath, record => record["Banned"] = true);
			using (Session session = new Session(dataPath))
			{
				Play(session);
				Assert.True(CatPlayFabManager.Get.IsBanned);
				Assert.False(CatPlayFabManager.Get.IsLoggedIn);
				Assert.True(session.WaitFor(() => session.Shows("This account has been suspended."), 2));

				// The ban is lifted while the session runs; the wait limit of 35 leaves room for
				// the game to log in again and search for a cloud save.
				Dashboard(dataPath, record => record["Banned"] = false);
				Assert.True(session.WaitFor(() => session.Log.Contains("No cloud save found"), 35));
				Assert.True(CatPlayFabManager.Get.IsLoggedIn);
				Assert.Contains("Start cloud conflict", session.Log);
				Assert.False(PlayerInfo.Get.IsGamePaused);
				// After the cloud check, the game must be neither paused nor holding the save
				// lock.
				Assert.False(CatSerializationManager.Get.SaveLock.IsLocked);
			}
		}

		[Fact]
		public void TheDashboardsClearSaveCommandStartsANewGameOnceAndIsAcknowledged()
		{
			string dataPath;
			using (Session session = new Session())
			{
				Play(session);
				// The jump moves the local save away from location 1, so a reset back to 1 is
				// visible.
				session.Debug("Jump 10 levels");
				dataPath = session.DataPath;
			}
			// A one-element array replaces any commands already in the record.
			Dashboard(dataPath, record => record["DashboardCommands"] = new JArray("Command:ClearSave"));
			using (Session session = new Session(dataPath))
			{
				Play(session);
				Assert.Equal(1, PlayerInfo.Get.location);
				// An emptied command array is the acknowledgement.
				Assert.True(session.WaitFor(() => !Server(dataPath)["DashboardCommands"].Any(), 2));
				Assert.Equal(PlayerInfo.UUID, (string)Server(dataPath)["DisplayName"]);
			}
		}

		[Fact]
		public void TheDashboardsForceCloudSaveCommandLoadsTheCloudCopyOverANewerLocalSave()
		{
			string dataPath;
			using (Session session = new Session())
			{
				Play(session);
				session.Debug("Jump 10 levels");
				// 1 plus the 10 jumped levels gives 11, which confirms the local save is ahead.
				Assert.Equal(11, PlayerInfo.Get.location);
				dataPath = session.DataPath;
			}
			Dashboard(dataPath, record => record["DashboardCommands"] = new JArray("Command:ForceCloudSave"));
			using (Session session = new Session(dataPath))
			{
				Assert.True(session.WaitFor(() => CatSerializationManager.Exists && CatSerializationManager.Get.DataLoaded, 10));
				// Location 1 rather than 11 shows that the cloud copy replaced the newer local
				// save.
				Assert.Equal(1, PlayerInfo.Get.location);
				Assert.True(session.WaitFor(() => !Server(dataPath)["DashboardCommands"].Any(), 2));
			}
		}

		[Fact]
		public void TheFacebookReminderShowsOnceFromLocationTen()
		{
			using (Session session = new Session())
			{
				Play(session);
				// Jumping back first puts the location below the reminder threshold, so no popup
				// is expected yet.
				session.Debug("Jump back 10 levels");
				session.Game.Wait(0.5);
				Assert.False(session.Shows("Connect to Facebook"));

				session.Debug("Jump 10 levels");
				Assert.True(session.WaitFor(() => session.Shows("Connect to Facebook"), 2));
				session.Game.Click("PopupFacebookRemind(Clone)/OkayButton");
				Assert.True(session.WaitFor(() => PlayerInfo.Get.hasSeenFacebookReminder, 2));

				session.Debug("Jump 10 levels");
				session.Game.Wait(0.5);
				Assert.False(session.Shows("Connect to Facebook"));
			}
		}

		[Fact]
		public void GooglePlaySignInIsAskedAtTheFirstStartAndLaterOnlyFromItsButton()
		{
			string dataPath;
			using (Session session = new Session())
			{
				Play(session);
				Assert.True(session.WaitFor(() => session.Log.Contains("[GOOGLE PLAY] Authentication: False"), 2));
				// The default of -1 tells an unset key apart from a stored 0.
				Assert.Equal(0, PlayerPrefs.GetInt(GooglePlayManager.GP_USER_CANCELLED_LOGIN, -1));
				dataPath = session.DataPath;
			}
			using (Session session = new Session(dataPath))
			{
				Play(session);
				Assert.DoesNotContain("[GOOGLE PLAY] Authentication: False", session.Log);
				session.Game.Click("GooglePlayButton");
				// The string overload of Assert.Single requires exactly one matching log entry, so
				// the sign-in was asked only once, by the click.
				Assert.Single(session.Log, "[GOOGLE PLAY] Authentication: False");
				Assert.False(Social.localUser.authenticated);
			}
		}

		[Fact]
		public void TheChangelogShowsOnceToAPlayerComingFromAnOlderVersion()
		{
			string dataPath = Player();
			// Setting HighestVersion lower than the running version makes this player look like
			// one coming from an older build.
			Dashboard(dataPath, record => record["UserData"]["HighestVersion"] = new JObject { { "Value", "2.14.0" } });
			using (Session session = new Session(dataPath))
			{
				Play(session);
				Assert.True(session.Shows("Version 2.15.0"));
				Assert.True(PlayerInfo.Get.IsGamePaused);

				session.Game.Click("CloseButton");
				// Closing the changelog writes the running version back to the record, which keeps
				// it from showing again.
				Assert.True(session.WaitFor(() => UserData(dataPath, "HighestVersion") == "2.15.0", 2));
				Assert.True(session.WaitFor(() => !PlayerInfo.Get.IsGamePaused, 2));
			}
		}

		[Fact]
		public void ResettingTheGameRestartsThroughCobbleWithANewSave()
		{
			using (Session session = new Session())
			{
				Play(session);
				session.Debug("Jump 10 levels");
				session.Debug("Reset Game State");

				Assert.True(session.WaitFor(() => session.Log.Contains("Loading scene Cobble"), 2));
				// The count runs over the whole session log, so it includes ComicScene loads from
				// before the reset.
				Assert.True(session.WaitFor(() => session.Log.Count(line => line == "Loading scene ComicScene") == 2, 15));
				Play(session);
				Assert.Equal(1, PlayerInfo.Get.location);
			}
		}

		[Fact]
		public void TheSupportTicketAttachesTheLogAndAFormWithAnEmptyFieldSendsNothing()
		{
			using (Session session = new Session())
			{
				Play(session);
				// nothing in the tree spawns the support popups (no prototype names them): made here as a scene would hold them
				SupportPopup support = new GameObject("Support").AddComponent<SupportPopup>();
				// ClickTicket writes attachment.txt into the data folder and logs the outgoing
				// e-mail line.
				support.ClickTicket();
				Assert.True(File.Exists(Path.Combine(session.DataPath, "attachment.txt")));
				Assert.Contains(session.Log, line => line.StartsWith("[Prime31 Etcetera stand-in] E-mail to support@studio.example, subject \"Tap Cats - Ticket\""));

				TicketSubmissionPopup form = new GameObject("Ticket").AddComponent<TicketSubmissionPopup>();
				form.nameField = Field("Player");
				form.emailField = Field("player@example.com");
				form.subjectField = Field("Lost cats");
				form.ticketField = Field("");
				form.SubmitTicket();
				session.Game.Wait(1);
				// With the ticket field empty, no tickets folder is created, so nothing was
				// stored.
				Assert.False(Directory.Exists(Path.Combine(session.DataPath, "tickets")));
			}
		}
	}
}
