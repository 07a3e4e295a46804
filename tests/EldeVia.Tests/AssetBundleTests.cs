/*
 * Exercises the asset bundle service with a local file downloader and a web downloader. Bundles
 * starts a conductor, hands the service its downloader and writes items.bundle, holding a Sword
 * prefab and the Vault scene, into a folder. For the web, BundleServer serves that folder over
 * HTTP on a background thread, while Wait steps frames in real time. Tests drive load, scene and
 * unload actions through state changes, then check HaveBundle, loaded assets, progress, Deferred
 * errbacks and logged errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using EldeVia.AssetBundles;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.Name;
using Xunit;

namespace EldeVia.Tests
{
	public class AssetBundleTests
	{
		/// <summary>
		/// NavigationTests.In places the action under the named state, and these tests run it with
		/// ChangeState to that state.
		/// </summary>
		static LoadAssetBundleAction Load(StateMachine machine, string state, string file)
		{
			LoadAssetBundleAction load = NavigationTests.In<LoadAssetBundleAction>(machine, state);
			load.bundle.value = file;
			return load;
		}

		/// <summary>The asset bundle service with its downloader, and a bundle "items.bundle" in the folder
		/// (a Sword prefab and the Vault scene).</summary>
		static AssetBundleService Bundles(AssetBundleDownloader downloader, string folder)
		{
			// The downloader is set before any load is asked.
			Conductor conductor = Scene.Start(typeof(NameService), typeof(AssetBundleService));
			AssetBundleService bundles = conductor.GetComponentInChildren<AssetBundleService>();
			bundles.bundleDownloader = downloader;
			Directory.CreateDirectory(folder);
			// The asset is listed by its full path and the scene by name; the tests ask for the
			// asset as Sword and for the scene by index 0.
			StandIn.WriteAssetBundle(Path.Combine(folder, "items.bundle"),
				new[] { new KeyValuePair<string, Type>("Assets/Prefabs/Sword.prefab", typeof(GameObject)) },
				new[] { "Assets/Scenes/Vault.unity" });
			return bundles;
		}

		static List<string> Errors()
		{
			List<string> errors = new List<string>();
			Debug.logged += (message, trace, type) => { if (type == LogType.Error) errors.Add(message); };
			return errors;
		}

		[Fact]
		public void ALocalBundleLoadsOnceGivesItsAssetsAndSceneAndUnloads()
		{
			LocalAssetBundleDownloader local = ScriptableObject.CreateInstance<LocalAssetBundleDownloader>();
			local.basePath = Path.Combine(StandIn.DataPath, "bundles");
			AssetBundleService bundles = Bundles(local, Path.Combine(StandIn.DataPath, "bundles"));
			List<string> errors = Errors();
			StateMachine loader = ConditionTriggerTests.Machine("Loader", "Idle", "Load", "Vault", "Drop", "DropAll", "Missing");
			// Two actions in one state ask for the same bundle; both finish with no error logged.
			LoadAssetBundleAction first = Load(loader, "Load", "items.bundle"), second = Load(loader, "Load", "items.bundle");
			// One step before the state change lets the machine and its actions start.
			StandIn.Step();

			loader.ChangeState("Load", new CATContext(loader.gameObject));
			StandIn.RunFrames(2);
			Assert.False(first.IsRunning || second.IsRunning);
			Assert.Empty(errors);
			Assert.True(bundles.HaveBundle("items.bundle"));

			BundledItemReference sword = new BundledItemReference { assetBundleName = "items.bundle", assetName = "Sword" };
			Assert.Equal("Sword", sword.Load<GameObject>().name);
			// With the bundle loaded, DownloadAndLoad's Deferred already holds the same object
			// that Load returns, before any frame runs.
			Assert.Same(sword.Load<GameObject>(), sword.DownloadAndLoad<GameObject>().result);
			GameObjectValue fromBundle = new GameObjectValue();
			fromBundle.referenceTarget.type = CATargetType.AssetBundle;
			fromBundle.referenceTarget.bundleFileName = "items.bundle";
			fromBundle.referenceTarget.named = "Sword";
			// An AssetBundle-type target resolves by bundle file name and asset name to that same
			// object.
			Assert.Same(sword.Load<GameObject>(), fromBundle.GetValue(new CATContext(loader.gameObject)));

			// The bundle's first scene, by index, with its loading progress held on the loader.
			loader.gameObject.AddComponent<ValueHolder>();
			LoadSceneFromAssetBundle vault = NavigationTests.In<LoadSceneFromAssetBundle>(loader, "Vault");
			vault.bundle.value = "items.bundle";
			vault.sceneNameOrIndex.value = "0";
			// Progress goes to the progress entry of the loader's own ValueHolder, which is added
			// just above for this.
			vault.loadProgress = new ValueReference(CATargetType.Owner) { referenceName = "progress" };
			// Kept across the scene load so the loader and its actions can still be checked
			// afterwards.
			UnityEngine.Object.DontDestroyOnLoad(loader.gameObject);
			loader.ChangeState("Vault", new CATContext(loader.gameObject));
			StandIn.Step();
			float progress = (float)loader.GetComponent<ValueHolder>()["progress"].GetGenericValue(new CATContext(loader.gameObject));
			// After one frame the load is under way, with the stored progress between 0 and 0.95.
			Assert.InRange(progress, 0f, 0.95f);
			// Runs until the scene action ends, with a limit of 30; by then the Vault scene is the
			// active one.
			Assert.True(StandIn.RunUntil(() => !vault.IsRunning, 30));
			Assert.Equal("Vault", SceneManager.GetActiveScene().name);

			NavigationTests.In<UnloadAssetBundlesAction>(loader, "Drop").bundle.value = "items.bundle";
			loader.ChangeState("Drop", new CATContext(loader.gameObject));
			StandIn.Step();
			Assert.False(bundles.HaveBundle("items.bundle"));
			// After unloading, Load on the same reference gives null.
			Assert.Null(sword.Load<GameObject>());

			// Loaded again, then dropped with every other.
			loader.ChangeState("Load", new CATContext(loader.gameObject));
			StandIn.RunFrames(2);
			Assert.True(bundles.HaveBundle("items.bundle"));
			NavigationTests.In<UnloadAllAssetBundlesAction>(loader, "DropAll");
			loader.ChangeState("DropAll", new CATContext(loader.gameObject));
			StandIn.Step();
			Assert.False(bundles.HaveBundle("items.bundle"));
			Assert.Empty(errors);

			// A missing file ends the load with an error.
			LoadAssetBundleAction missing = Load(loader, "Missing", "missing.bundle");
			loader.ChangeState("Missing", new CATContext(loader.gameObject));
			StandIn.RunFrames(2);
			Assert.False(missing.IsRunning);
			Assert.False(bundles.HaveBundle("missing.bundle"));
			// The logged error names the missing file.
			Assert.Contains(errors, e => e.Contains("missing.bundle"));
			// An asset asked of it gets the failure, not a bundle that is not there.
			Deferred shield = new BundledItemReference { assetBundleName = "missing.bundle", assetName = "Shield" }.DownloadAndLoad<GameObject>();
			// The asset's Deferred result is the Exception itself, whose message names the bundle.
			Assert.Contains("missing.bundle", ((Exception)shield.result).Message);
		}

		/// <summary>Serves the files of a folder on 127.0.0.1 at a free port until disposed.</summary>
		sealed class BundleServer : IDisposable
		{
			readonly HttpListener listener = new HttpListener();
			public readonly string url;

			/// <summary>
			/// Port 0 lets the system pick a free port; the probe is stopped at once and that port
			/// goes into the HttpListener prefix.
			/// </summary>
			public BundleServer(string folder)
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				int port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				url = "http://127.0.0.1:" + port;
				listener.Prefixes.Add(url + "/");
				listener.Start();
				// The background thread does not keep the process alive; once Dispose closes the
				// listener, GetContext throws and the thread returns.
				new Thread(() => {
					while (listener.IsListening)
					{
						HttpListenerContext context;
						try { context = listener.GetContext(); } catch (Exception) { return; }
						// Only the last URL segment is used as the file name, so a request for
						// /items.bundle serves items.bundle from the folder.
						string file = Path.Combine(folder, context.Request.Url.Segments[context.Request.Url.Segments.Length - 1]);
						if (File.Exists(file))
						{
							byte[] data = File.ReadAllBytes(file);
							// The length is set before the bytes are written, and Close ends each
							// response; a file not in the folder gets 404 with no body.
							context.Response.ContentLength64 = data.Length;
							context.Response.OutputStream.Write(data, 0, data.Length);
						}
						else
							context.Response.StatusCode = 404;
						context.Response.Close();
					}
				}) { IsBackground = true }.Start();
			}

			public void Dispose() { listener.Close(); }
		}

		/// <summary>Runs frames until done, for up to five seconds of real time (the fetch runs on its own).</summary>
		static bool Wait(Func<bool> done)
		{
			// Real time is used because the HTTP fetch runs on other threads; the 5 ms sleep gives
			// them time between frames.
			DateTime end = DateTime.UtcNow.AddSeconds(5);
			while (!done() && DateTime.UtcNow < end)
			{
				StandIn.Step();
				Thread.Sleep(5);
			}
			return done();
		}

		[Fact]
		public void AWebBundleIsFetchedOnceWithProgressAndAnUnreachableOneEndsTheLoad()
		{
			string folder = Path.Combine(StandIn.DataPath, "site");
			WebAssetBundleDownloader web = ScriptableObject.CreateInstance<WebAssetBundleDownloader>();
			AssetBundleService bundles = Bundles(web, folder);
			List<string> errors = Errors();
			List<float> progress = new List<float>();
			// Each ProgressChanged event's data is recorded, so the test can show that progress
			// was reported at least once.
			bundles.Subscribe("ProgressChanged", e => progress.Add((float)e.data));
			StateMachine loader = ConditionTriggerTests.Machine("Loader", "Idle", "Load");
			LoadAssetBundleAction first = Load(loader, "Load", "items.bundle"), second = Load(loader, "Load", "items.bundle");
			GameObject label = new GameObject("Progress");
			Text text = label.AddComponent<Text>();
			// The text shows the prefix followed by TotalProgress; with nothing downloading it
			// reads Loading 1.
			label.AddComponent<UIAssetBundleLoadProgressTextDataBind>().prefix.value = "Loading ";
			Image bar = new GameObject("Bar").AddComponent<Image>();
			bar.gameObject.AddComponent<UIAssetBundleLoadProgressFillDataBind>();
			StandIn.Step();
			Assert.Equal("Loading 1", text.text);

			BundledItemReference sword = new BundledItemReference { assetBundleName = "items.bundle", assetName = "Sword" };
			using (BundleServer server = new BundleServer(folder))
			{
				web.baseURL = server.url;
				loader.ChangeState("Load", new CATContext(loader.gameObject));
				StandIn.Step();
				// Two load actions ask for the bundle, but only one download is in flight.
				Assert.Equal(1, bundles.TotalDownloadingBundles);
				// Two asked from the bundle in flight: each gets the asset.
				Deferred[] asked = { sword.DownloadAndLoad<GameObject>(), sword.DownloadAndLoad<GameObject>() };
				// While downloading, TotalProgress is below 1 and both the bar's fill and the
				// label follow it.
				Assert.True(bundles.TotalProgress < 1f);
				Assert.Equal(bundles.TotalProgress, bar.fillAmount);
				Assert.Equal("Loading " + bundles.TotalProgress, text.text);
				Assert.True(Wait(() => !first.IsRunning && !second.IsRunning));
				Assert.All(asked, d => Assert.Same(sword.Load<GameObject>(), d.result));
			}
			Assert.Empty(errors);
			Assert.NotEmpty(progress);
			Assert.Equal(1f, bundles.TotalProgress);
			Assert.Equal(1f, bar.fillAmount);
			Assert.Equal("Loading 1", text.text);
			Assert.Equal("Sword", sword.Load<GameObject>().name);

			// The server is gone: the load ends instead of waiting.
			LoadAssetBundleAction gone = Load(loader, "Idle", "other.bundle");
			loader.ChangeState("Idle", new CATContext(loader.gameObject));
			Assert.True(Wait(() => !gone.IsRunning));
			Assert.False(bundles.HaveBundle("other.bundle"));
			Assert.Equal(0, bundles.TotalDownloadingBundles);
		}

		[Fact]
		public void AFailedWebDownloadReachesTheErrbacksOfTheBundleAndTheAssetAndLeavesNothingInFlight()
		{
			string folder = Path.Combine(StandIn.DataPath, "site");
			WebAssetBundleDownloader web = ScriptableObject.CreateInstance<WebAssetBundleDownloader>();
			AssetBundleService bundles = Bundles(web, folder);
			// The server is disposed at once, so its url names a port with no listener and the
			// fetch cannot connect.
			using (BundleServer gone = new BundleServer(folder)) { web.baseURL = gone.url; }
			List<object> failures = new List<object>();
			// Each errback records the error and returns it unchanged; the bundle and the asset
			// asked from it each get one, giving two failures.
			Deferred bundle = bundles.DownloadBundle("items.bundle", 0).AddErrback((err, p) => { failures.Add(err); return err; });
			Deferred sword = new BundledItemReference { assetBundleName = "items.bundle", assetName = "Sword" }.DownloadAndLoad<GameObject>()
				.AddErrback((err, p) => { failures.Add(err); return err; });

			Assert.True(Wait(() => bundle.called && sword.called));
			Assert.Equal(2, failures.Count);
			Assert.All(failures, f => Assert.Contains("Cannot connect to destination host", f.ToString()));
			// The failed download leaves nothing counted as downloading.
			Assert.Equal(0, bundles.TotalDownloadingBundles);
		}

		[Fact]
		public void AWebBundleThatTheServerDoesNotHaveReachesTheErrbacksOfTheBundleAndTheAsset()
		{
			string folder = Path.Combine(StandIn.DataPath, "site");
			WebAssetBundleDownloader web = ScriptableObject.CreateInstance<WebAssetBundleDownloader>();
			AssetBundleService bundles = Bundles(web, folder);
			List<object> failures = new List<object>();
			using (BundleServer server = new BundleServer(folder))
			{
				web.baseURL = server.url;
				// other.bundle is not in the served folder, so the server answers 404, and both
				// the bundle and its asset get an error carrying that status.
				Deferred bundle = bundles.DownloadBundle("other.bundle", 0).AddErrback((err, p) => { failures.Add(err); return err; });
				Deferred shield = new BundledItemReference { assetBundleName = "other.bundle", assetName = "Shield" }.DownloadAndLoad<GameObject>()
					.AddErrback((err, p) => { failures.Add(err); return err; });
				Assert.True(Wait(() => bundle.called && shield.called));
			}
			Assert.Equal(2, failures.Count);
			Assert.All(failures, f => Assert.Contains("404", f.ToString()));
			Assert.False(bundles.HaveBundle("other.bundle"));
		}
	}
}
