// Stands in for the engine player of the avatar renderer (TobiiAvatarCamera.exe): it creates the
// renderer's objects and components from part 011 and runs their frames (Start, Update,
// LateUpdate, coroutines) until the renderer quits. Missing art is a blank placeholder.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Tobii.Renderer.Capture;
using Tobii.Renderer.Capture.MonoBehaviours;
using UnityEngine;

namespace TobiiAvatarCamera
{
    public static class Program
    {
        private static readonly MainThreadContext Context = new MainThreadContext();
        private static readonly HashSet<MonoBehaviour> Started = new HashSet<MonoBehaviour>();
        private static readonly Stopwatch Clock = Stopwatch.StartNew();

        public static bool HasQuit { get; private set; }

        public static int Main(string[] args)
        {
            CreateScene();
            while (!HasQuit)
            {
                RunFrame();
                Thread.Sleep(1000 / Math.Max(Application.targetFrameRate, 1));
            }
            return 0;
        }

        /// <summary>
        /// The calling thread becomes the renderer's main thread.
        /// </summary>
        public static void CreateScene()
        {
            SynchronizationContext.SetSynchronizationContext(Context);
            Application.quitting += () => HasQuit = true;
            Resources.Add("Compute/RGBtoNV12", new ComputeShader("RGBtoNV12Fast", "RGBtoNV12HQ"));

            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.SetActive(false);
            camera.AddComponent<Camera>();
            camera.AddComponent<AvatarCameraSettings>();
            var renderer = camera.AddComponent<RendererNV12>();
            renderer.Preview = false;
            renderer.DebugFileOutput = false;
            camera.SetActive(true);

            new GameObject("ExternalCommunication").AddComponent<ExternalCommunicationHandler>();
            var landmarks = new GameObject("FacialLandmarks");
            var landmarkMarker = new GameObject("DebugLandmark");
            landmarkMarker.AddComponent<Renderer>();
            landmarkMarker.SetActive(false);
            landmarks.AddComponent<FacialLandmarksProvider>().DebugLandmarksPrefab = landmarkMarker;
            landmarks.AddComponent<SharedMemFacialLandmarksSource>();
            new GameObject("Avatar").AddComponent<AvatarAnimator>();
            new GameObject("AvatarSelector").AddComponent<AvatarSelector>();
            new GameObject("Capture").AddComponent<ExampleCaptureComponent>();
        }

        public static void RunFrame()
        {
            var now = (float)Clock.Elapsed.TotalSeconds;
            Time.deltaTime = Math.Max(now - Time.time, 0.001f);
            Time.time = now;
            Context.RunPosted();
            foreach (var behaviour in EnabledBehaviours().Where(Started.Add))
                behaviour.Call("Start");
            foreach (var behaviour in EnabledBehaviours())
                behaviour.Call("Update");
            MonoBehaviour.RunCoroutines(false);
            foreach (var behaviour in EnabledBehaviours())
                behaviour.Call("LateUpdate");
            MonoBehaviour.RunCoroutines(true);
        }

        private static MonoBehaviour[] EnabledBehaviours()
        {
            return UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.enabled).ToArray();
        }

        /// <summary>
        /// Runs awaited continuations of the scripts on the main thread, at the start of a frame.
        /// </summary>
        private class MainThreadContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();

            public override void Post(SendOrPostCallback d, object state)
            {
                posted.Enqueue(() => d(state));
            }

            public void RunPosted()
            {
                for (var count = posted.Count; count > 0 && posted.TryDequeue(out var action); count--)
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        UnityEngine.Debug.LogException(e);
                    }
                }
            }
        }
    }
}
