/*
 * Starts Firebase after making sure its dependencies are available, creates and initializes every
 * IFirebaseFeature class found by reflection, and keeps the ready ones in a registry looked up by
 * type. It also holds a locked queue of IFirebaseAction items filled through QueueAction and
 * drained on late update once a scene exists, plus a helper that logs how a Firebase task ended.
 * FirebaseLogCatProvider turns the core log category on by default.
 */
using System;
using System.Collections.Generic;
using TaldaRio.Events;
using TaldaRio.Extensions;
using UnityEngine;
using TaldaRio;
using TaldaRio.Jobs;
using TaldaRio.REST;
using TaldaRio.Plugins.FirebaseIntegration;
using Firebase.Messaging;
using Debug = UnityEngine.Debug;
using TaldaRio.Settings;
using UnityEngine.Events;
using System.Threading.Tasks;
using Firebase;

namespace TaldaRio.Plugins.FirebaseIntegration
{
	public class FirebaseLogCatProvider : LogCatProvider
	{
		public FirebaseLogCatProvider () : base ()
		{
			
		}
		public override Type GetEnumCategories ()
		{
			return typeof(FirebaseLogCategories);
		}
		public override bool IsDefaultEnabled (Enum category)
		{
			// The cast expects a FirebaseLogCategories value; only FirebaseCore is on by default,
			// others follow the base rule.
			FirebaseLogCategories cat = (FirebaseLogCategories)category;

			switch (cat) 
			{
				case FirebaseLogCategories.FirebaseCore:
					return true;
			}

			return base.IsDefaultEnabled (category);
		}
	}
	public class FirebasePlugin : PersistentSingleton<FirebasePlugin,ShowInHierarchy>
	{
		List<IFirebaseAction> pendingActions = new List<IFirebaseAction>();
		object actionsLock = new object();
		Dictionary<Type, IFirebaseFeature> featureRegistry = new Dictionary<Type, IFirebaseFeature>();
		public void Init (Action<bool> onInitialized)
		{
			Firebase.DependencyStatus dependencyStatus = Firebase.FirebaseApp.CheckDependencies();
			if (dependencyStatus != Firebase.DependencyStatus.Available) {
				// When dependencies are missing it tries to fix them and checks again; if they are
				// still unavailable it logs an error and reports false, and no features are
				// created.
				Firebase.FirebaseApp.FixDependenciesAsync().ContinueWith(task => {
					dependencyStatus = Firebase.FirebaseApp.CheckDependencies();
					if (dependencyStatus == Firebase.DependencyStatus.Available) {
						InitializeFeatures(onInitialized);
					} else {
						PSLog.E(FirebaseLogCategories.FirebaseCore).Invoke("Could not resolve all Firebase dependencies {0}, Firebase wont be available!".Format(dependencyStatus));
						onInitialized.SafeInvoke(false);
					}
				});
			} else {
				InitializeFeatures(onInitialized);
			}
		}

		protected override void OnLateUpdate()
		{
			if (pendingActions.Count > 0)
			{
				Scene scene = GameController.GetCurrentScene();
				if (scene != null)
				{
					lock(actionsLock)
					{
						// QueueAction inserts at index 0, so walking from the end handles the
						// oldest action first, and removing at i never shifts an index still to be
						// visited. Actions not yet ready stay queued for a later frame; ready ones
						// are processed or ignored and removed either way.
						for(int i = pendingActions.Count-1; i>=0; i--)
						{
							IFirebaseAction action = pendingActions[i];
							if(action.IsReady())
							{
								if(action.CanProcess())
								{
									action.Process();
								}
								else
								{
									action.Ignore();
								}
								pendingActions.RemoveAt(i);
							}
						}
					}
				}
			}
		}

		public void QueueAction(IFirebaseAction action)
		{
			lock (actionsLock) {
				pendingActions.Insert(0,action);
			}
		}

		void InitializeFeatures (Action<bool> onInitialized)
		{
			PSLog.L (FirebaseLogCategories.FirebaseCore).Invoke("Initializing Fire base".Format ());
			Type[] featureTypes = Utils.FindClassesOfType<IFirebaseFeature>();
			// Expects one knock per found type: each feature knocks when its initialize reports,
			// or at once if it could not be created, so onInitialized gets true even when some
			// features failed.
			MultiGate initGate = new MultiGate (featureTypes.Length, delegate {
				onInitialized.SafeInvoke(true);
			});

			for (int i = 0; i < featureTypes.Length; i++) 
			{
				Type fatureType = featureTypes [i];
				IFirebaseFeature feaure = Activator.CreateInstance (fatureType) as IFirebaseFeature;

				if (feaure != null) {
					feaure.initialize (delegate(bool ready) {

						if (ready) {
							// Only features reporting ready are registered, keyed by the exact
							// type created, so GetFeature returns null for any other type
							// argument.
							if (!featureRegistry.ContainsKey(fatureType))
							{ 
								featureRegistry.Add(fatureType, feaure);
							}
						}

						initGate.Knock ();
					});
				} else {
					initGate.Knock ();
				}
			}
		}

		public TFeature GetFeature<TFeature>() where TFeature : class, IFirebaseFeature {
			if (featureRegistry.ContainsKey (typeof(TFeature)))
				return featureRegistry [typeof(TFeature)] as TFeature;

			return null;
		}

		public bool LogTaskCompletion(Task task, string operation) {

			// Returns true only for a task that completed without cancellation or fault; for a
			// faulted task each flattened inner exception is logged, with its error code when it
			// is a FirebaseException.
			bool complete = false;
			if (task.IsCanceled) {
				PSLog.W(FirebaseLogCategories.FirebaseCore).Invoke("{0} canceled.".Format(operation));
			} else if (task.IsFaulted) {
				PSLog.E(FirebaseLogCategories.FirebaseCore).Invoke("{0} threw an error.".Format(operation));
				foreach (Exception exception in task.Exception.Flatten().InnerExceptions) {
					string firebaseEx = "Unknown";
					FirebaseException storageException = exception as FirebaseException;
					if (storageException != null) {
						firebaseEx = string.Format("Error.{0}", storageException.ErrorCode);
					}

					PSLog.E(FirebaseLogCategories.FirebaseCore).Invoke("  - {0}: {1}".Format( firebaseEx, exception.ToString()));
				}
			} else if (task.IsCompleted) {
				PSLog.L(FirebaseLogCategories.FirebaseCore).Invoke("{0} completed.".Format(operation));
				complete = true;
			}

			return complete;
		}
	}
}
