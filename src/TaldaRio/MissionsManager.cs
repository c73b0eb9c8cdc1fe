/*
 * Coordinates mission state between the missions API, UserMissionsSettings and the UI list.
 * Request, cancel, status and collect calls go out through MissionsApiRequest. Their results are
 * written into UserMissionsSettings, missions are re-evaluated, and UpdateMissions rebuilds the
 * shared static MissionsList. Incoming atoms are fed to each user mission and trigger an
 * evaluation, which can post status updates and queue notifications unless muted.
 * MissionListProvider holds one UserMissionProvider per mission, plus null-mission placeholders
 * for free slots, sorted by UserMissionComparer.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using TaldaRio.Extensions;
using TaldaRio.UI;
using TaldaRio.Quests;
using TaldaRio.Events;
using TaldaRio.Settings;

namespace TaldaRio {
	public class MissionsManager : PersistentEventManager<MissionsManager> {
		/// <summary>
		/// Static and shared by every caller; UpdateMissions replaces its contents wholesale.
		/// </summary>
		public static MissionListProvider MissionsList = new MissionListProvider();

		/// <summary>
		/// While true, EvalMissions returns at once, which suppresses status updates as well as
		/// notifications.
		/// </summary>
		static bool MissionNotificationsMuted = false;
		/// <summary>
		/// Cached so that the same delegate is handed to UserMissionsSettings.OnMissionUpdated each
		/// time the hook is installed.
		/// </summary>
		static Action<int> OnMissionUpdatedCalback;

		#region Requests

		public static void RequestMissions(string decisionPoint, Hashtable clientData, Action<bool> onSuccess = null, Action<string> onError = null) {
			MissionsApiRequest.RequestMissions(decisionPoint, clientData, result => {
				var jsonDecisionPoint = result.GetHash("decisionPoint");
				var jsonMissions = result.GetList("userMissions");
				var jsonCurrentEventPeriodStartDate = result.GetLong("currentPeriodStartDate", 0L);
				var jsonCanceledMissions = result.GetInt("canceledMissions", 0);

				// The hook is installed only while MissionsList has no entries, which is the case
				// before any UpdateMissions call has filled it.
				var emptyMissions = MissionsList.Count();
				if(emptyMissions == 0) {
					if(OnMissionUpdatedCalback == null) {
						OnMissionUpdatedCalback = UpdateMission;
					}
					UserMissionsSettings.OnMissionUpdated = OnMissionUpdatedCalback;
				}

				// Order matters. The settings are replaced first. EvalMissions(true) then
				// evaluates the new data without raising notifications. Only after that is the UI
				// list rebuilt, so it shows the evaluated state.
				UserMissionsSettings.UpdateUserMissions(ParseListMissions(jsonMissions), new DecisionPoint(jsonDecisionPoint), TimeUtils.GetOffsetedTimeSpanInMiliSeconds(jsonCurrentEventPeriodStartDate), jsonCanceledMissions);
				EvalMissions(true);
				UpdateMissions();
				onSuccess.SafeInvoke(true);
			}, e => {
				onError.SafeInvoke(e);
				PSLog.E(CommonLogCategories.HTTP).Invoke(PSLog.Format("Error receiving missions: {0}", e));
			});
		}

		public static void UpdateMissionStatus(UserMission userMission, QuestStatus status, Action<UserMission> onSuccess = null, Action<string> onError = null) {
			// A null mission is ignored: no request is sent and neither callback runs.
			if(userMission != null) {
				// Maps each quest Uid to the list of its progression atoms as hashes;
				// Hashtable.Add throws if two progressions share a quest Uid.
				Hashtable hashtable = new Hashtable();
				foreach(QuestProgression p in userMission.UserQuestsProgression) {
					var answers = new ArrayList();
					foreach(QAtom r in p.Progression) {
						answers.Add(r.ToHash());
					}
					hashtable.Add(p.Quest.Uid, answers);
				}

				// Only Accepted counts as success; every other status, including InProgress, is
				// sent as "FAILED".
				var missionStatus = status == QuestStatus.Accepted ? "COMPLETED" : "FAILED";
				
				MissionsApiRequest.UpdateMissionStatus(userMission.Id, missionStatus, hashtable.ToJSONString(), result => {
					PSLog.L(CommonLogCategories.Missions).Invoke(PSLog.Format("UpdateMissionStatus --> Result: {0}", result.ToJSONString()));

					var status2 = result.GetString("status", string.Empty);
					// The status string returned by the server, not the requested one, is applied
					// to the mission before the list is refreshed.
					userMission.UpdateStatus(status2);
					UpdateMissions();
					onSuccess.SafeInvoke(userMission);
				}, e => {
					onError.SafeInvoke(e);
					PSLog.E(CommonLogCategories.HTTP).Invoke(PSLog.Format("Error updating mission status: {0}", e));
				});
			}
        }

		public static void CollectMissionRewards(UserMission mission, Action<UserMission> onSuccess = null, Action<string> onError = null) {
			if(mission != null) {
				MissionsApiRequest.PostCollectMission(mission.Id, result => {
					PSLog.L(CommonLogCategories.Missions).Invoke(PSLog.Format("CollectMission --> Result: {0}", result.ToJSONString()));
					// The stored mission is replaced by one built from the response, but onSuccess
					// still receives the object that was passed in.
					UserMissionsSettings.UpdateUserMission(new UserMission(result));
					UpdateMissions();
					onSuccess.SafeInvoke(mission);
				}, e => {
					onError.SafeInvoke(e);
					PSLog.E(CommonLogCategories.HTTP).Invoke(PSLog.Format("Error collecting mission rewards: {0}", e));
				});
			}
		}

		public static void CancelMission(UserMission mission, Hashtable clientData, Action<bool> onSuccess = null, Action<string> onError = null) {
			if(mission != null) {
				// The cancel response has the same shape as the RequestMissions response. The
				// whole mission set, decision point, period start and cancel count are replaced,
				// in the same evaluate-then-rebuild order.
				MissionsApiRequest.PostCancelMission(mission.Id, clientData, result => {
					var jsonDecisionPoint = result.GetHash("decisionPoint");
					var jsonMissions = result.GetList("userMissions");
					var jsonCurrentEventPeriodStartDate = result.GetLong("currentPeriodStartDate", 0L);
					var jsonCanceledMissions = result.GetInt("canceledMissions", 0);

					UserMissionsSettings.UpdateUserMissions(ParseListMissions(jsonMissions), new DecisionPoint(jsonDecisionPoint), TimeUtils.GetOffsetedTimeSpanInMiliSeconds(jsonCurrentEventPeriodStartDate), jsonCanceledMissions);
					EvalMissions(true);
					UpdateMissions();
					onSuccess.SafeInvoke(true);
				}, e => {
					onError.SafeInvoke(e);
					PSLog.E(CommonLogCategories.HTTP).Invoke(PSLog.Format("Error cancelling mission rewards: {0}", e));
				});
			}
		}

		#endregion

		#region Missions Evaluation

		static List<UserMission> ParseListMissions(ArrayList listMissions) {
			var parsedList = new List<UserMission>();
			// Each entry must be a Hashtable; the foreach cast throws on any other element type.
			foreach(Hashtable obj in listMissions) {
				var m = new UserMission(obj);
				parsedList.Add(m);
			}
			return parsedList;
		}

		/// <summary>
		/// Signals the settings first, then repopulates MissionsList from
		/// UserMissionsSettings.UserMissions plus the current number of empty slots.
		/// </summary>
		static void UpdateMissions() {
			UserMissionsSettings.MissionsSettingsUpdated();
			MissionsList.UpdateMissions(UserMissionsSettings.UserMissions, UserMissionsSettings.GetNumEmptyMissions());
		}

		/// <summary>
		/// Lighter than UpdateMissions: it only marks the matching list entries dirty and re-sorts,
		/// without rebuilding the list.
		/// </summary>
		public static void UpdateMission(int id) {
			UserMissionsSettings.MissionsSettingsUpdated();
			MissionsList.UpdateMission(id);
		}

		public static void UpdateMissionsLocaleSettings() {
			UserMissionsSettings.MissionsSettingsUpdated();
		}

		/// <summary>
		/// Returns an empty Hashtable; being virtual, it can be overridden by a subclass.
		/// </summary>
		public virtual Hashtable GetMissionsClientData() {
			return new Hashtable();
		}

		public static void EvalMissions(bool forceEval) {
			if(MissionNotificationsMuted) {
				return;
			}

			// Collected missions are skipped. forceEval is passed to EvalQuests and also decides
			// whether changes raise notifications: a forced evaluation never notifies.
			foreach(UserMission mission in UserMissionsSettings.UserMissions) {
				if(mission.Status != UserMission.MissionStatus.Collected) {
					MissionResult oldResult = mission.LastEvaluationResult;
					MissionResult newResult = mission.EvalQuests(forceEval);
					PSLog.L(CommonLogCategories.Missions).Invoke(PSLog.Format("Eval Mission {0}, Results: {1}", mission.Mission.Uid, newResult.Status.ToSafeString()));

					// A status request goes out only while the mission is still Active and its
					// result is no longer InProgress; e.g. an Accepted result leads to a
					// "COMPLETED" post.
					if(mission.Status == UserMission.MissionStatus.Active && newResult.Status != QuestStatus.InProgress) {
						UpdateMissionStatus(mission, newResult.Status);
					}

					if(!forceEval && HasMissionChanged(oldResult, newResult)) {
						AddMissionNotification(mission.Mission.Translated.Description, oldResult, newResult);
					}
				}
			}
		}

		public static bool HasMissionChanged(MissionResult lastResult, MissionResult newResult) {
			// Counts as changed when the status differs, or when a single-quest mission's event
			// count rises. E.g. InProgress with NumEvents going from 2 to 3 returns true, while a
			// multi-quest mission whose status is unchanged returns false.
			if(lastResult.Status != newResult.Status || (newResult.QuestResults.Length == 1 && lastResult.QuestResults[0].StateResult.NumEvents < newResult.QuestResults[0].StateResult.NumEvents)) {
				return true;
			}
			return false;
		}

		public static void AddMissionNotification(string title, MissionResult statusBefore, MissionResult statusAfter) {
			MissionsNotificationsManager.Instance.AddNotification(new MissionNotificationData(title, statusBefore, statusAfter));
		}

		#endregion
		#region Atoms

		public static void OnAtomsReceived(ArrayList atoms) {
			PSLog.L(CommonLogCategories.Missions).Invoke(PSLog.Format("NEW ATOMS RECEIVED:"));
			foreach (Hashtable sfsObject in atoms) {
				PSLog.L(CommonLogCategories.Missions).Invoke(PSLog.Format("ATOM: {0}", sfsObject.ToJSONString()));
			}

			// The logging above runs even when the batch yields no atoms; in that case no mission
			// is evaluated.
			List<QAtom> qAtoms = QAtom.CreateMultiple(atoms);
			if(qAtoms == null || qAtoms.Count == 0) {
				return;
			}

			// Every mission receives the whole batch, whatever its status, before a non-forced
			// evaluation that may raise notifications.
			foreach(UserMission m in UserMissionsSettings.UserMissions) {
				m.AddAtoms(qAtoms);
			}

			EvalMissions(false);
		}

		#endregion

		public static int GetNumEmptyMissions() {
			return UserMissionsSettings.GetNumEmptyMissions();
		}

		public static bool CancelationsAvailable() {
			return UserMissionsSettings.CancelationsAvailable();
		}

		public static int GetNumCancelationsAvailable() {
			return UserMissionsSettings.GetNumCancelationsAvailable();
		}

		public static long GetCurrentPeriodStartDate() {
			return UserMissionsSettings.CurrentPeriodStartDate;
		}

		public static long GetNextPeriodStartDate() {
			return UserMissionsSettings.GetNextPeriodStartDate();
		}

		/// <summary>
		/// Remaining time for new Period Start, in milliseconds
		/// </summary>
		/// <returns>The remaining time for next period start date.</returns>
		public static long GetRemainingTimeForNextPeriodInMillis() {
			// Turns negative once the next period start has passed; e.g. a start 1000 ms ahead
			// gives 1000.
			return UserMissionsSettings.GetNextPeriodStartDate() - TimeUtils.CurrentTimeMillis();
		}

		/// <summary>
		/// Remaining time for new Period Start, in seconds
		/// </summary>
		/// <returns>The remaining time for next period in seconds.</returns>
		public static float GetRemainingTimeForNextPeriodInSeconds() {
			// Example: 90500 ms remaining gives 90.5 seconds.
			return GetRemainingTimeForNextPeriodInMillis() / 1000f;
		}

		public static void MuteNotifications() {
			MissionNotificationsMuted = true;
		}

		/// <summary>
		/// Passing eval as true runs a non-forced evaluation at once. This covers atoms that
		/// arrived while muted, which were added to the missions but not evaluated.
		/// </summary>
		public static void UnmuteNotifications(bool eval = false) {
			MissionNotificationsMuted = false;
			if(eval) {
				EvalMissions(false);
			}
		}

		#region Test

		/// <summary>
		/// Builds UserMission objects from GetJsonTest's fixed payload synchronously; onError is
		/// never invoked.
		/// </summary>
		public void RequestTestMissions(Action<List<UserMission>> onSuccess, Action<string> onError) {
			Hashtable obj = GetJsonTest();

			Hashtable jsonDecisionPoint = obj.GetHash("decisionPoint");
			ArrayList jsonMissions = obj.GetList("userMissions");
			int jsonCanceledMissions = obj.GetInt("canceledMissions", 0);

			List<UserMission> list = new List<UserMission>();
			foreach(Hashtable jsonMission in jsonMissions) {
				UserMission item = new UserMission(jsonMission);
				list.Add(item);
			}

			onSuccess.SafeInvoke(list);
		}

		/// <summary>
		/// Returns a hard-coded sample response parsed into a Hashtable, with the same top-level
		/// keys that RequestMissions reads.
		/// </summary>
		public Hashtable GetJsonTest() {
			string json = "{\"decisionPoint\":{\"id\":1,\"uid\":\"DEFAULT\",\"description\":\"Test\",\"maxActiveNormalMissions\":3,\"periodBetweenActivationsMins\":1440,\"amountOfActivationsPerPeriod\":3,\"amountOfDiscardsPerPeriod\":1,\"videoGame\":{\"id\":10}},\"userMissions\":[{\"id\":36,\"status\":\"ACTIVE\",\"mission\":{\"id\":1,\"uid\":\"fdgdfg\",\"type\":\"EVENT\",\"startDate\":1541977200000,\"endDate\":1544569200000,\"maxDurationMins\":0,\"maxRepetitions\":0,\"cancelable\":true,\"graphicResources\":{\"id\":1,\"name\":\"Monedas\",\"path\":\"graphicsResources/currency/common\",\"triggerTime\":null,\"duration\":null,\"animation\":true},\"parallelQuests\":[{\"uid\":\"TEMPLATE\",\"root\":{\"uid\":\"FROM_STATE\",\"transitions\":[{\"blacklist\":[],\"evaluators\":[{\"atoms\":[{\"uid\":\"ATOM\",\"metas\":{}}],\"type\":\"IGNORE_OTHERS\",\"amount\":1}],\"destination\":{\"uid\":\"TO_STATE\",\"transitions\":[]}}]},\"repeatOnReject\":false,\"timestamp\":1543408773000}],\"benefits\":[{\"id\":7434,\"description\":\"lobby.coins\",\"type\":\"INTEGER\",\"showOnClient\":true,\"fireWhen\":\"ALWAYS\",\"value\":21000}],\"timestamp\":1543418433000,\"translated\":{}},\"created\":1543924844757,\"updated\":null,\"expired\":false,\"expirationDate\":1544569200000},{\"id\":37,\"status\":\"ACTIVE\",\"mission\":{\"id\":2,\"uid\":\"AAA\",\"type\":\"NORMAL\",\"maxDurationMins\":0,\"maxRepetitions\":0,\"cancelable\":false,\"cta\":\"{}\",\"graphicResources\":{\"id\":1,\"name\":\"Monedas\",\"path\":\"graphicsResources/currency/common\",\"triggerTime\":null,\"duration\":null,\"animation\":true},\"parallelQuests\":[{\"uid\":\"TEMPLATE\",\"root\":{\"uid\":\"FROM_STATE\",\"transitions\":[{\"blacklist\":[],\"evaluators\":[{\"atoms\":[{\"uid\":\"ATOM\",\"metas\":{}}],\"type\":\"IGNORE_OTHERS\",\"amount\":1}],\"destination\":{\"uid\":\"TO_STATE\",\"transitions\":[]}}]},\"repeatOnReject\":false,\"timestamp\":1543408773000}],\"benefits\":[],\"timestamp\":1543500006000,\"translated\":{}},\"created\":1543924845217,\"updated\":null,\"expired\":false,\"expirationDate\":null}],\"currentPeriodStartDate\":1543920883000,\"canceledMissions\":0}";
			return json.FromJSONString();
		}

		#endregion
	}

	/// <summary>
	/// Entries whose UserMission is null stand for free mission slots.
	/// </summary>
	public class MissionListProvider : TaldaRio.UI.UITypes.ListDataProvider<UserMissionProvider> { 
		public MissionListProvider(int capacity = 0) : base(capacity) {
		}

		public MissionListProvider(List<UserMissionProvider> userMissions) : base(userMissions) {
		}
		
		/// <summary>
		/// Rebuild order: clear, add one provider per mission, top up or trim the empty
		/// placeholders, sort, then notify listeners and the current scene if there is one.
		/// </summary>
		public void UpdateMissions(List<UserMission> listMissions, int numEmptyMission) {
			Clear();
			foreach(UserMission mission in listMissions) {
				AddMission(mission);
			}
			UpdateEmptyMissions(numEmptyMission);

			SortMissionList();

			NotifyChanged();

			Scene currentScene = GameController.GetCurrentScene();
			if(currentScene != null) currentScene.UpdateNotifications();
		}

		void AddMission(UserMission mission) {
			Add(new UserMissionProvider(mission));
		}

		public void UpdateMission(int id) {
			// Matches by mission id and skips placeholders; with no match, nothing is sorted or
			// notified.
			var l_Mission = GetListData(null).FindAll(m => m.UserMission != null && m.UserMission.Id == id);
			if(l_Mission != null && l_Mission.Count > 0) {
				l_Mission.ForEach( m => {
					m.SetDirty(true);
				});
				SortMissionList();
				NotifyChanged();
			}
		}

		void UpdateEmptyMissions(int numEmptyMissions) {
			// Brings the placeholder count to numEmptyMissions; e.g. with 1 present and 3 wanted,
			// two are added, and with 4 present and 1 wanted, the first three found are removed.
			List<UserMissionProvider> l_MissionsEmptys = GetListData(null).FindAll(m => m.UserMission == null);
			if(l_MissionsEmptys.Count < numEmptyMissions) {
				int numMissionsToAdd = numEmptyMissions - l_MissionsEmptys.Count;
				for(int i = 0; i < numMissionsToAdd; i++) {
					AddEmptyMission();
				}
				NotifyChanged();
			}
			else if(l_MissionsEmptys.Count > numEmptyMissions) {
				int numMissionsToRemove = l_MissionsEmptys.Count - numEmptyMissions;
				for(int i = 0; i < numMissionsToRemove; i++) {
					if(l_MissionsEmptys.Count > i) {
						Remove(l_MissionsEmptys[i]);
					}
				}
				NotifyChanged();
			}
		}

		void AddEmptyMission() {
			Add(new UserMissionProvider(null));
		}

		void SortMissionList() {
			// Orders the entries with UserMissionComparer; the callers notify listeners
			// afterwards.
			GetListData(null).Sort(new UserMissionComparer());
		}
	}
}
