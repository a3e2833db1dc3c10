/*
 * Tests drive a SlingshotConnectionCLI through a DispatchProxy recorder that stands in for its
 * ISlingshotNotificationCLI callback, and check the exact order of notifications it raises. The
 * recorder queues every callback and starts the connection as soon as ConnectionDidConnect
 * arrives, so each test begins with a connection moving on its own through connect, start and a
 * first client-list update. Tests then call connection methods and pull notifications one by one
 * with Expect, so every notification, including progress ones a test doesn't inspect, must be
 * consumed in arrival order. Each test instance owns one connection and one temporary folder, both
 * released in Dispose.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using SlingshotCLI;
using Xunit;

namespace SlingshotCLI.Tests
{
    // Records every notification the wrapper hands on; on ConnectionDidConnect it starts the connection,
    // as SessionController does.
    public class NotificationRecorder : DispatchProxy
    {
        /// <summary>
        /// A BlockingCollection lets a test wait for notifications raised on other threads; with
        /// its default queue they come out in the order they were added.
        /// </summary>
        public readonly BlockingCollection<(string Name, object[] Args)> Received = new BlockingCollection<(string, object[])>();
        /// <summary>
        /// Must be assigned before the connection can raise ConnectionDidConnect, or the start call
        /// in Invoke would dereference null.
        /// </summary>
        public SlingshotConnectionCLI Connection;

        /// <summary>
        /// Every interface call lands here; the call is queued before ConnectionStart runs, so
        /// ConnectionDidConnect sits in Received ahead of anything the start raises.
        /// </summary>
        protected override object Invoke(MethodInfo method, object[] args)
        {
            Received.Add((method.Name, args));
            if (method.Name == nameof(ISlingshotNotificationCLI.ConnectionDidConnect))
            {
                // The first argument is the connection cookie (the first test checks it equals 1),
                // boxed as uint.
                Connection.ConnectionStart((uint)args[0]);
            }
            return null;
        }

        /// <summary>
        /// Takes the next notification in arrival order, waiting up to 5 seconds, and fails if none
        /// arrives or its name differs; returns the raw argument array for the caller to inspect.
        /// </summary>
        public object[] Expect(string name)
        {
            Assert.True(Received.TryTake(out var next, TimeSpan.FromSeconds(5)), "no notification; expected " + name);
            Assert.Equal(name, next.Name);
            return next.Args;
        }

        /// <summary>
        /// Argument 1 of the client-list update is a JSON array; requiring exactly one entry checks
        /// that the local user is the only client, whose fields (dpk, uid, un, vs, dn, m, h, vid
        /// and so on) the tests then read.
        /// </summary>
        public JObject ExpectLocalUser()
        {
            JArray list = JArray.Parse((string)Expect("ConnectionDidReceiveUpdatedClientList")[1]);
            return (JObject)Assert.Single(list);
        }

        /// <summary>
        /// Passes only if nothing arrives within 300 ms; when nothing does, next is the default
        /// tuple with a null Name, which the message concatenation treats as empty.
        /// </summary>
        public void ExpectSilence()
        {
            Assert.False(Received.TryTake(out var next, TimeSpan.FromMilliseconds(300)), "unexpected " + next.Name);
        }
    }

    public class SlingshotConnectionCLITests : IDisposable
    {
        /// <summary>
        /// Passed to ConnectionCreate as the local device key and expected back as the string dpk
        /// in the client list and as an int in chat echoes.
        /// </summary>
        private const string LocalDevicePK = "7";
        private readonly NotificationRecorder recorder;
        private readonly SlingshotConnectionCLI connection;
        /// <summary>
        /// xUnit builds a new instance per test, so each test has its own connection, and the first
        /// test expects that connection's cookie to be 1.
        /// </summary>
        private readonly uint cookie;
        /// <summary>
        /// A fresh temporary folder per test instance, removed recursively in Dispose.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("slingshot-tests").FullName;

        public SlingshotConnectionCLITests()
        {
            // The proxy object both implements the interface and is a NotificationRecorder, which
            // is why the cast on the next line works.
            ISlingshotNotificationCLI callback = DispatchProxy.Create<ISlingshotNotificationCLI, NotificationRecorder>();
            recorder = (NotificationRecorder)callback;
            connection = new SlingshotConnectionCLI(callback);
            recorder.Connection = connection;
            // The user name contains quotes so the tests can check it survives the trip into the
            // JSON client list and chat echoes.
            connection.ConnectionCreate(out cookie, "127.0.0.1", 5000, "ABC123", "42", "login-cookie", "Alice \"A\"", "Desktop", "device-1", LocalDevicePK, "secret");
        }

        public void Dispose()
        {
            // Stop is called even when a test already stopped the connection; its return value is
            // ignored.
            connection.ConnectionStop(cookie);
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Follows ConnectionDidConnect: the start yields ConnectionDidStart and then one
        /// client-list update.
        /// </summary>
        private void ExpectStarted()
        {
            recorder.Expect("ConnectionDidStart");
            recorder.ExpectLocalUser();
        }

        [Fact]
        public void ConnectionLifeRunsFromConnectThroughStartToSilentStop()
        {
            Assert.Equal(1u, cookie);
            Assert.Equal(1u, recorder.Expect("ConnectionDidConnect")[0]);
            recorder.Expect("ConnectionDidStart");
            JObject user = recorder.ExpectLocalUser();
            Assert.Equal(LocalDevicePK, (string)user["dpk"]);
            Assert.Equal("42", (string)user["uid"]);
            Assert.Equal("Alice \"A\"", (string)user["un"]);
            Assert.Equal(0, (int)user["isGuest"]);

            // After stopping, a mute must raise nothing, not even a client-list update.
            connection.ConnectionStop(cookie);
            recorder.Expect("ConnectionDidStop");
            connection.ConnectionMute(cookie);
            recorder.ExpectSilence();
        }

        [Fact]
        public void ChatMessageComesBackFromTheLocalUser()
        {
            recorder.Expect("ConnectionDidConnect");
            ExpectStarted();
            // The verbatim string holds a real backslash; the echo is compared after
            // Regex.Unescape, so the text is expected back with that backslash escaped.
            connection.ConnectionSendChatMessage(cookie, @"Hello \ there");
            object[] echo = recorder.Expect("ConnectionDidReceiveChatMessage");
            Assert.Equal(@"Hello \ there", Regex.Unescape((string)echo[1]));
            Assert.Equal("Alice \"A\"", echo[2]);
            // The timestamp is a double in Unix seconds and only has to fall within a minute of
            // now.
            Assert.InRange((double)echo[3], DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60, DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 60);
            Assert.Equal(int.Parse(LocalDevicePK), echo[4]);
        }

        [Fact]
        public void NotesEditsAreKeptWithoutEchoAndAnsweredOnRequest()
        {
            recorder.Expect("ConnectionDidConnect");
            ExpectStarted();
            // Edits raise no notification, so the next one Expect sees is the requested document.
            // Trace: "Hello", then " big world" at 5 gives "Hello big world", replacing 3 chars at
            // 6 ("big") with "small" gives "Hello small world", deleting 1 at 0 gives "ello small
            // world".
            connection.ConnectionDocumentContentChangeAppend(cookie, "Hello", 0, 0);
            connection.ConnectionDocumentContentChangeAppend(cookie, " big world", 5, 0);
            connection.ConnectionDocumentContentChangeReplace(cookie, "small", 6, 3);
            connection.ConnectionDocumentContentChangeDelete(cookie, 0, 1);
            // Format changes leave the text unchanged.
            connection.ConnectionDocumentFormatChange(cookie, 1, 0, 0, 0, 4);
            connection.ConnectionDocumentSetDefaultFormat(cookie, 0, 1, 0);
            // Position 100 lies past the 16-character text, so the delete must report a nonzero
            // error.
            Assert.NotEqual(0, connection.ConnectionDocumentContentChangeDelete(cookie, 100, 1));

            connection.ConnectionDocumentRequestLocalDocument(cookie);
            object[] document = recorder.Expect("ConnectionDidReceiveDocumentCurrentDocument");
            Assert.Equal("ello small world", document[1]);
            Assert.Equal(0u, document[2]);
            // 16 is the length of "ello small world".
            Assert.Equal(16u, document[3]);
        }

        [Fact]
        public void NotesEditsReleaseTheirCopiesOfTheText()
        {
            // One million 'x' characters; each round appends, replaces and deletes the whole text,
            // so the document is empty again at each round's start.
            string text = new string('x', 1 << 20);
            Process process = Process.GetCurrentProcess();
            long before = process.WorkingSet64;
            for (int i = 0; i < 100; i++)
            {
                Assert.Equal(0, connection.ConnectionDocumentContentChangeAppend(cookie, text, 0, 0));
                Assert.Equal(0, connection.ConnectionDocumentContentChangeReplace(cookie, text, 0, (uint)text.Length));
                Assert.Equal(0, connection.ConnectionDocumentContentChangeDelete(cookie, 0, (uint)text.Length));
            }
            process.Refresh();
            // The 200 calls that pass the text would grow memory by well over 100 MiB if each kept
            // a 1 MiB or larger copy; shrinkage passes because the lower bound is long.MinValue.
            Assert.InRange(process.WorkingSet64 - before, long.MinValue, 100L << 20);
        }

        [Fact]
        public void FileIsUploadedDownloadedToAFolderAndDeleted()
        {
            recorder.Expect("ConnectionDidConnect");
            ExpectStarted();
            string source = Path.Combine(folder, "notes.txt");
            File.WriteAllText(source, "shared text");
            connection.ConnectionUploadFile(cookie, "notes.txt", source);
            object[] info = recorder.Expect("ConnectionDidReceiveFileInfo");
            uint fileID = (uint)info[1];
            // Arguments from index 2: display name, source path, size 11 (the length of "shared
            // text"), user id, device key and 2.
            Assert.Equal(new object[] { "notes.txt", source, 11u, "42", LocalDevicePK, 2u }, info.Skip(2));
            recorder.Expect("ConnectionDidReceiveFileProgress");
            // Two progress notifications per transfer, the second reporting 100 in argument 2.
            Assert.Equal(100u, recorder.Expect("ConnectionDidReceiveFileProgress")[2]);
            Assert.Equal(fileID, recorder.Expect("ConnectionDidReceiveFileUploadComplete")[1]);

            string target = Directory.CreateDirectory(Path.Combine(folder, "downloads")).FullName;
            connection.ConnectionDownloadFile(cookie, fileID, target);
            recorder.Expect("ConnectionDidReceiveFileProgress");
            recorder.Expect("ConnectionDidReceiveFileProgress");
            object[] complete = recorder.Expect("ConnectionDidReceiveFileDownloadComplete");
            // The completed path is the target folder joined with the file name.
            Assert.Equal(Path.Combine(target, "notes.txt"), complete[2]);
            Assert.Equal("shared text", File.ReadAllText((string)complete[2]));

            connection.ConnectionDeleteFile(cookie, fileID);
            Assert.Equal(fileID, recorder.Expect("ConnectionDidReceiveFileDeletionNotice")[1]);
            // A second delete of the same id must fail and raise no further notice.
            Assert.NotEqual(0, connection.ConnectionDeleteFile(cookie, fileID));
            recorder.ExpectSilence();
        }

        [Fact]
        public void FailedTransfersAreReported()
        {
            recorder.Expect("ConnectionDidConnect");
            ExpectStarted();
            // A missing source still yields file info, then an upload failure with no progress,
            // and the failed file cannot be downloaded.
            connection.ConnectionUploadFile(cookie, "gone.txt", Path.Combine(folder, "gone.txt"));
            uint fileID = (uint)recorder.Expect("ConnectionDidReceiveFileInfo")[1];
            Assert.Equal(fileID, recorder.Expect("ConnectionDidReceiveFileUploadFailed")[1]);
            Assert.NotEqual(0, connection.ConnectionDownloadFile(cookie, fileID, folder));

            string source = Path.Combine(folder, "moved.txt");
            File.WriteAllText(source, "soon moved");
            connection.ConnectionUploadFile(cookie, "moved.txt", source);
            fileID = (uint)recorder.Expect("ConnectionDidReceiveFileInfo")[1];
            recorder.Expect("ConnectionDidReceiveFileProgress");
            recorder.Expect("ConnectionDidReceiveFileProgress");
            recorder.Expect("ConnectionDidReceiveFileUploadComplete");
            // Deleting the source after upload makes the download fail after one progress
            // notification, tying the download to the uploaded file's original path.
            File.Delete(source);
            connection.ConnectionDownloadFile(cookie, fileID, Directory.CreateDirectory(Path.Combine(folder, "downloads")).FullName);
            recorder.Expect("ConnectionDidReceiveFileProgress");
            Assert.Equal(fileID, recorder.Expect("ConnectionDidReceiveFileDownloadFailed")[1]);
        }

        [Fact]
        public void NullDownloadPathUsesTheDefaultDownloadsFolder()
        {
            recorder.Expect("ConnectionDidConnect");
            ExpectStarted();
            string source = Path.Combine(folder, "picture.png");
            File.WriteAllBytes(source, new byte[] { 1, 2, 3 });
            connection.ConnectionUploadFile(cookie, "picture.png", source);
            uint fileID = (uint)recorder.Expect("ConnectionDidReceiveFileInfo")[1];
            recorder.Expect("ConnectionDidReceiveFileProgress");
            recorder.Expect("ConnectionDidReceiveFileProgress");
            recorder.Expect("ConnectionDidReceiveFileUploadComplete");

            // The test never creates this folder, so the download must produce it.
            string defaults = Path.Combine(folder, "default");
            connection.ConnectionSetDefaultDownloadsPath(cookie, defaults);
            // A null target makes the download use the path set just before.
            connection.ConnectionDownloadFile(cookie, fileID, null);
            recorder.Expect("ConnectionDidReceiveFileProgress");
            recorder.Expect("ConnectionDidReceiveFileProgress");
            Assert.Equal(Path.Combine(defaults, "picture.png"), recorder.Expect("ConnectionDidReceiveFileDownloadComplete")[2]);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(defaults, "picture.png")));
        }

        [Fact]
        public void SharingMuteAndHoldShowInTheClientList()
        {
            recorder.Expect("ConnectionDidConnect");
            ExpectStarted();
            connection.ConnectionSetShareDeviceName(cookie, "Desktop");
            connection.ConnectionShareDesktopStart(cookie, 0, "127.0.0.1", 7000, "airplay");
            JObject user = recorder.ExpectLocalUser();
            Assert.Equal((1, "Desktop"), ((int)user["vs"], (string)user["dn"]));

            connection.ConnectionSetShareDeviceName(cookie, "Stand-in App");
            Assert.Equal("Stand-in App", (string)recorder.ExpectLocalUser()["dn"]);
            connection.ConnectionShareDesktopStop(cookie, 0);
            Assert.Equal(0, (int)recorder.ExpectLocalUser()["vs"]);

            // Starting with 99 must fail and raise no client-list update; 1001 matches the
            // HWND_int that ConnectionGetVisibleAppWindows lists.
            Assert.NotEqual(0, connection.ConnectionShareAppStart(cookie, "127.0.0.1", 7000, "airplay", 99));
            connection.ConnectionShareAppStart(cookie, "127.0.0.1", 7000, "airplay", 1001);
            Assert.Equal(1, (int)recorder.ExpectLocalUser()["vs"]);
            connection.ConnectionShareAppStop(cookie);
            Assert.Equal(0, (int)recorder.ExpectLocalUser()["vs"]);
            // Device sharing takes a JSON description.
            connection.ConnectionShareDeviceStart(cookie, "{\"mdns_records\":{}}");
            Assert.Equal(1, (int)recorder.ExpectLocalUser()["vs"]);
            connection.ConnectionShareDeviceStop(cookie);
            Assert.Equal(0, (int)recorder.ExpectLocalUser()["vs"]);

            connection.ConnectionMute(cookie);
            Assert.Equal(1, (int)recorder.ExpectLocalUser()["m"]);
            connection.ConnectionUnmute(cookie);
            Assert.Equal(0, (int)recorder.ExpectLocalUser()["m"]);
            connection.ConnectionHold(cookie);
            Assert.Equal(1, (int)recorder.ExpectLocalUser()["h"]);
            connection.ConnectionUnhold(cookie);
            Assert.Equal(0, (int)recorder.ExpectLocalUser()["h"]);
        }

        [Fact]
        public void VideoStartsWithAPreviewWindowAndStops()
        {
            recorder.Expect("ConnectionDidConnect");
            ExpectStarted();
            // Before a device is chosen, starting video reports status 0 and raises nothing.
            connection.ConnectionVideoStart(cookie, out uint status);
            Assert.Equal(0u, status);

            connection.ConnectionEnumerateVideoDevices(cookie, out uint count, out string[] names, out string[] links, out uint[] isDefault);
            Assert.Equal((1u, "Stand-in Camera", 1u), (count, names[0], isDefault[0]));
            connection.ConnectionSetVideoDevice(cookie, links[0], out status);
            Assert.Equal(1u, status);
            connection.ConnectionVideoStart(cookie, out status);
            Assert.Equal(1u, status);
            connection.ConnectionVideoIsStarted(cookie, out int state);
            Assert.Equal(1, state);
            object[] window = recorder.Expect("ConnectionDidReceiveVideoWindow");
            // Arguments 2 to 5: window id 255, width 640, height 480 and the local device key.
            Assert.Equal(new object[] { 255, 640f, 480f, LocalDevicePK }, window.Skip(2).Take(4));
            Assert.Equal(255, (int)recorder.ExpectLocalUser()["vid"]);
            IntPtr frame = connection.GetBackBuffer(255);
            Assert.NotEqual(IntPtr.Zero, frame);
            // Byte 3 of the first pixel is expected to be 0xFF.
            Assert.Equal(0xFF, Marshal.ReadByte(frame, 3));
            // Tuple elements run left to right, so the first read returns 1 and clears the flag to
            // 0 for the second.
            Assert.Equal((1, 0), (connection.GetBackBufferDirty(255), connection.GetBackBufferDirty(255)));

            connection.ConnectionVideoStop(cookie, out status);
            Assert.Equal(1u, status);
            Assert.Equal(255, recorder.Expect("ConnectionDidStopVideoWindow")[1]);
            Assert.Equal(-1, (int)recorder.ExpectLocalUser()["vid"]);
            connection.ConnectionVideoIsStarted(cookie, out state);
            Assert.Equal(0, state);
            // Once the window stops, its back buffer is gone.
            Assert.Equal(IntPtr.Zero, connection.GetBackBuffer(255));
        }

        [Fact]
        public void DevicesDesktopsAndWindowsAreEnumerated()
        {
            // Runs without waiting for connect notifications; enumeration works right after
            // ConnectionCreate.
            connection.ConnectionEnumerateAudioDevices(cookie, out uint count, out string[] names, out string[] ids, out uint[] isInput, out uint[] isSelected);
            Assert.Equal(2u, count);
            Assert.Equal(new[] { "Stand-in Microphone", "Stand-in Speaker" }, names);
            Assert.Equal(new uint[] { 1, 0 }, isInput);
            Assert.Equal(new uint[] { 1, 1 }, isSelected);
            connection.ConnectionSetAudioInputDevice(cookie, ids[0], out uint status);
            Assert.Equal(1u, status);
            // ids[0] is the input device, so using it as the output reports status 0.
            connection.ConnectionSetAudioOutputDevice(cookie, ids[0], out status);
            Assert.Equal(0u, status);

            string desktops = null;
            // The string goes in null and comes back filled with a JSON array of desktops.
            connection.ConnectionShareDesktopEnumerateDesktops(cookie, out uint desktopsCount, ref desktops);
            JObject desktop = (JObject)Assert.Single(JArray.Parse(desktops));
            Assert.Equal((1u, "Display 1", 0, "0,0,1920,1080"), (desktopsCount, (string)desktop["name"], (int)desktop["index"], (string)desktop["rect"]));

            string windows = null;
            connection.ConnectionGetVisibleAppWindows(cookie, ref windows);
            JObject window = (JObject)Assert.Single(JArray.Parse(windows));
            Assert.Equal((1001, "Stand-in App"), ((int)window["HWND_int"], (string)window["AppName"]));
        }
    }
}
