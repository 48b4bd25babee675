using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Tobii.AvatarCommunication.CommunicationApis;
using Tobii.AvatarCommunication.FaceData;
using TobiiAvatarCamera;
using Xunit;

namespace Tobii.AvatarCommunication.Host.Tests
{
    /// <summary>
    /// Runs the renderer's scene in this process, its frames on the test thread: Mono shares named
    /// memory-mapped files, mutexes and events only within one process.
    /// </summary>
    public sealed class RendererFixture : IDisposable
    {
        public RendererFixture()
        {
            Host = new AvatarHost(new CommunicationApiFactory(), new Locator(), new InProcessRunner());
            Started = Run(Host.Start());
        }

        public AvatarHost Host { get; }

        public bool Started { get; }

        public static T Run<T>(Task<T> task)
        {
            Run((Task)task);
            return task.Result;
        }

        public static void Run(Task task)
        {
            while (!task.IsCompleted)
                Frame();
            task.Wait();
        }

        /// <summary>
        /// The renderer's main-thread context, which CreateScene gives the thread that creates the scene: frames run
        /// under it on whichever test thread runs them, so the scripts' awaited continuations run between frames.
        /// </summary>
        private static SynchronizationContext rendererContext;

        public static void Frame()
        {
            SynchronizationContext.SetSynchronizationContext(rendererContext);
            Program.RunFrame();
            Thread.Sleep(5);
        }

        public void Dispose()
        {
            Run(Host.Stop());
            Host.Dispose();
        }

        private class Locator : IAvatarProcessLocator
        {
            public string GetRenderersLocation() => typeof(Program).Assembly.Location;
        }

        private class InProcessRunner : IAvatarProcessRunner, IProcessInfo
        {
            public Task<IProcessInfo> Start(string fileName)
            {
                Program.CreateScene();
                rendererContext = SynchronizationContext.Current;
                return Task.FromResult<IProcessInfo>(this);
            }

            public void End(string processName)
            {
            }

            public bool IsRunning(string processName) => false;

            public void Cache(string fileName)
            {
            }

            bool IProcessInfo.IsRunning => !Program.HasQuit;

            public void WaitForExit(TimeSpan timeout)
            {
                var clock = Stopwatch.StartNew();
                while (!Program.HasQuit && clock.Elapsed < timeout)
                    Frame();
            }

            public void ForceExit()
            {
            }
        }
    }

    public class AvatarHostTests : IClassFixture<RendererFixture>
    {
        private readonly AvatarHost host;
        private readonly bool started;

        public AvatarHostTests(RendererFixture fixture)
        {
            host = fixture.Host;
            started = fixture.Started;
        }

        private static void Frames(int count)
        {
            for (var i = 0; i < count; i++)
                RendererFixture.Frame();
        }

        [Fact]
        public void Start_HandshakesWithTheRenderer()
        {
            Assert.True(started);
            Assert.True(host.IsRunning);
            Assert.True(ExternalCommunicationHandler.Instance.IsConnected);
        }

        [Fact]
        public void LoadAvatar_IsAnsweredByTheRenderer_AndFramesFlowOnceAnAvatarLoaded()
        {
            var folder = Path.Combine(Path.GetTempPath(), "avatar-host-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var frame = new byte[1280 * 720 * 3 / 2];

            Frames(5);
            Assert.False(host.GetPixelBuffer(frame));
            Assert.False(RendererFixture.Run(host.LoadAvatar(new Uri(Path.Combine(folder, "missing.glb")).AbsoluteUri)));

            Assert.True(RendererFixture.Run(host.LoadAvatar(WriteAvatar(folder, "halfbody"))));
            Frames(3);
            Assert.True(host.GetPixelBuffer(frame));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void LoadAvatar_WithoutEyeBones_FailsAndLeavesNoAvatar()
        {
            var folder = Path.Combine(Path.GetTempPath(), "avatar-host-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);

            Assert.False(RendererFixture.Run(host.LoadAvatar(WriteAvatar(folder, "halfbody", withEyes: false))));
            Assert.Equal(UnityEngine.Vector3.zero, AvatarAnimator.Instance.GetAvatarHeadWorldPosition());
            Directory.Delete(folder, true);
        }

        [Fact]
        public void FaceData_SetByTheHost_IsReadBySharedMemFacialLandmarksSource()
        {
            var face = new FacialLandmarksData();
            face.pos = new[] { 10f, 40f, 600f };
            face.rot = new[] { 0.1f, -0.2f, 0f };

            host.SetFaceData(face);
            Frames(2);

            var source = UnityEngine.Object.FindObjectsOfType<SharedMemFacialLandmarksSource>().Single();
            var received = source.GetFacialLandmarksData();
            Assert.Equal(face.pos, received.pos);
            Assert.Equal(face.rot, received.rot);
            Assert.True(FacialLandmarksProvider.Instance.AvatarAnimationData.IsValid);
        }

        [Fact]
        public void AvatarCameraSettings_SetByTheHost_AreReadBack()
        {
            const string key = "Avatar.NeutralExpression";
            Assert.True(RendererFixture.Run(host.SetAvatarCameraSettings(key, true)));
            Assert.Equal((true, true), RendererFixture.Run(host.GetAvatarCameraSettings(key)));
            Assert.True(RendererFixture.Run(host.SetAvatarCameraSettings(key, false)));
            Assert.Equal((true, false), RendererFixture.Run(host.GetAvatarCameraSettings(key)));
        }

        /// <summary>
        /// A binary glTF model holding only the node tree of a half-body rig, with its metadata
        /// beside it; returns the model's file address.
        /// </summary>
        private static string WriteAvatar(string folder, string bodyType, bool withEyes = true)
        {
            var json = "{\"asset\":{\"version\":\"2.0\"},\"scene\":0,\"scenes\":[{\"nodes\":[0]}],\"nodes\":["
                + "{\"name\":\"Armature\",\"children\":[1]},{\"name\":\"Hips\",\"children\":[2]},"
                + "{\"name\":\"Spine\",\"children\":[3]},{\"name\":\"Neck\",\"translation\":[0,1.5,0],\"children\":[4]},"
                + (withEyes
                    ? "{\"name\":\"Head\",\"translation\":[0,0.1,0],\"children\":[5,6]},"
                      + "{\"name\":\"LeftEye\",\"translation\":[0.03,0.06,0.08]},{\"name\":\"RightEye\",\"translation\":[-0.03,0.06,0.08]}]}"
                    : "{\"name\":\"Head\",\"translation\":[0,0.1,0]}]}");
            var jsonBytes = Encoding.UTF8.GetBytes(json.PadRight((json.Length + 3) / 4 * 4));
            var name = withEyes ? "avatar" : "avatar-without-eyes";
            var model = Path.Combine(folder, name + ".glb");
            using (var writer = new BinaryWriter(File.Create(model)))
            {
                writer.Write(0x46546C67u);
                writer.Write(2u);
                writer.Write((uint)(20 + jsonBytes.Length));
                writer.Write(jsonBytes.Length);
                writer.Write(0x4E4F534Au);
                writer.Write(jsonBytes);
            }
            File.WriteAllText(Path.Combine(folder, name + ".json"), "{\"bodyType\":\"" + bodyType + "\"}");
            return new Uri(model).AbsoluteUri;
        }
    }
}
