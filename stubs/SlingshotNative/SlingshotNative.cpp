// Stand-in for the maker's native Slingshot engine (not the real engine). It exports the functions that
// SlingshotCLI's NativeMethods declares and behaves as a session whose only participant is the local user:
// chat is echoed back, the notes text is kept, files are copied for real, and sharing, mute, hold and video
// show in the client list and the video-window notifications. Its devices are one stand-in microphone,
// speaker and camera, one desktop and one application window. ConnectionDidConnect is raised inside
// ConnectionCreate; every other notification comes from the stand-in's own thread.

#include <chrono>
#include <condition_variable>
#include <cstdint>
#include <cstdio>
#include <cstdlib>
#include <deque>
#include <filesystem>
#include <functional>
#include <map>
#include <mutex>
#include <set>
#include <string>
#include <system_error>
#include <thread>
#include <vector>

#if defined(_WIN32)
#define SLINGSHOT_EXPORT extern "C" __declspec(dllexport)
#define SLINGSHOT_CALL __cdecl
#else
#define SLINGSHOT_EXPORT extern "C" __attribute__((visibility("default")))
#define SLINGSHOT_CALL
#endif

namespace fs = std::filesystem;
typedef std::u16string ustring;

// Numbered as SlingshotCLI.Notification, the order of ISlingshotNotificationCLI.
enum Notification
{
    DidConnect, DidDisconnect, DidStart, DidStop, DidUpdateAudioDevices, DidUpdateSelectedAudioDevice,
    DidReceiveChatMessage, DidReceiveTimeDiff, DidReceiveErrorWithInfoCallback, DidReceiveVideoStateChange,
    DidReceiveVideoWindow, DidStopVideoWindow, DidUpdateVideoWindow, DidReceiveRequestToShareScreen,
    DidChangeCameraState, DidLoseSpecificAppWhileMirroring, DidReceiveVoiceRating, DidReceiveVideoControl,
    DidReceiveUpdatedClientList, DidReceiveUserConnect, DidReceiveUserDisconnect, DidReceiveFileInfo,
    DidReceiveFileProgress, DidReceiveFileDownloadComplete, DidReceiveFileDownloadFailed, DidReceiveFileUploadComplete,
    DidReceiveFileUploadFailed, DidReceiveFileDeletionNotice, DidReceiveDocumentRevision,
    DidReceiveDocumentContentChangeAppend, DidReceiveDocumentContentChangeDelete, DidReceiveDocumentContentChangeReplace,
    DidReceiveDocumentCurrentDocument, DidReceiveDocumentFormatChangeToggleBold,
    DidReceiveDocumentFormatChangeToggleItalic, DidReceiveDocumentFormatChangeToggleUnderline,
    NotificationCount
};

typedef void (SLINGSHOT_CALL *CookieCallback)(uint32_t);
typedef void (SLINGSHOT_CALL *CookieStringCallback)(uint32_t, const char16_t*);
typedef void (SLINGSHOT_CALL *CookieIntCallback)(uint32_t, int32_t);
typedef void (SLINGSHOT_CALL *CookieUIntCallback)(uint32_t, uint32_t);
typedef void (SLINGSHOT_CALL *CookieUIntUIntCallback)(uint32_t, uint32_t, uint32_t);
typedef void (SLINGSHOT_CALL *CookieUIntStringCallback)(uint32_t, uint32_t, const char16_t*);
typedef void (SLINGSHOT_CALL *ChatMessageCallback)(uint32_t, const char16_t*, const char16_t*, double, int32_t);
typedef void (SLINGSHOT_CALL *VideoWindowCallback)(uint32_t, intptr_t, int32_t, float, float, const char16_t*, int32_t);
typedef void (SLINGSHOT_CALL *FileInfoCallback)(uint32_t, uint32_t, const char16_t*, const char16_t*, uint32_t, const char16_t*, const char16_t*, uint32_t);
typedef void (SLINGSHOT_CALL *DocumentChangeCallback)(uint32_t, const char16_t*, uint32_t, uint32_t);

static const uint32_t kCookie = 1;
static const uint32_t kPreviewStream = 255;
static const uint32_t kFrameWidth = 640, kFrameHeight = 480;
static const uint32_t kStatusUploading = 2;
static const int64_t kStandInWindow = 1001;
static const ustring kMicrophone = u"stand-in-microphone", kSpeaker = u"stand-in-speaker", kCamera = u"stand-in-camera";

struct SessionFile
{
    ustring name;
    ustring path;
};

struct Format
{
    int bold, italic, underline;
    uint32_t location, length;
};

namespace SlingshotNative
{
    struct SlingshotConnection
    {
        void* callbacks[NotificationCount] = {};

        std::mutex lock;
        std::condition_variable wake;
        std::deque<std::function<void()>> queue;
        bool quit = false;
        bool stopped = false;
        std::thread worker;

        bool created = false;
        bool started = false;
        std::map<std::string, ustring> identity;
        std::map<std::string, uint32_t> settings;

        bool muted = false, held = false, sharing = false, videoOn = false;
        ustring shareDeviceName = u"Desktop";
        ustring audioInput = kMicrophone, audioOutput = kSpeaker, videoDevice;
        ustring downloadsPath;

        ustring document;
        Format defaultFormat = {0, 0, 0, 0, 0};
        std::vector<Format> formats;

        std::map<uint32_t, SessionFile> files;
        std::set<uint32_t> pendingDownloads;
        uint32_t nextFileID = 1;

        std::vector<uint8_t> frame;
        int frameDirty = 0;
        int pointX = 0, pointY = 0;

        // Answers of the enumerations, kept until the next call.
        std::vector<ustring> names, ids;
        std::vector<const char16_t*> namePointers, idPointers;
        std::vector<uint32_t> firstFlags, secondFlags;
        ustring json;
    };
}
using SlingshotNative::SlingshotConnection;

static void RunNotifications(SlingshotConnection* c)
{
    for (;;)
    {
        std::function<void()> next;
        {
            std::unique_lock<std::mutex> guard(c->lock);
            c->wake.wait(guard, [c] { return c->quit || !c->queue.empty(); });
            if (c->quit)
            {
                return;
            }
            next = std::move(c->queue.front());
            c->queue.pop_front();
        }
        next();
    }
}

// Queues a notification for the stand-in's thread; after ConnectionStop nothing more is sent.
static void Post(SlingshotConnection* c, std::function<void()> notification)
{
    std::lock_guard<std::mutex> guard(c->lock);
    if (!c->stopped)
    {
        c->queue.push_back(std::move(notification));
        c->wake.notify_one();
    }
}

template <typename Callback, typename... Args>
static void Notify(SlingshotConnection* c, Notification n, Args... args)
{
    Callback callback = reinterpret_cast<Callback>(c->callbacks[n]);
    if (callback != nullptr)
    {
        callback(args...);
    }
}

static bool Valid(SlingshotConnection* c, uint32_t cookie)
{
    return c != nullptr && c->created && cookie == kCookie;
}

static ustring Text(const char16_t* s)
{
    return s == nullptr ? ustring() : ustring(s);
}

static ustring Widen(const std::string& s)
{
    return ustring(s.begin(), s.end());
}

static std::string Narrow(const ustring& s)
{
    return std::string(s.begin(), s.end());
}

static ustring JsonString(const ustring& s)
{
    ustring result = u"\"";
    for (char16_t ch : s)
    {
        if (ch == u'"' || ch == u'\\')
        {
            result += u'\\';
            result += ch;
        }
        else if (ch < 0x20)
        {
            char escaped[8];
            std::snprintf(escaped, sizeof escaped, "\\u%04x", (unsigned)ch);
            result += Widen(escaped);
        }
        else
        {
            result += ch;
        }
    }
    return result + u"\"";
}

static ustring Flag(bool on)
{
    return on ? u"1" : u"0";
}

// The client list: the local user alone, with the flags this connection has set.
static ustring ClientList(SlingshotConnection* c)
{
    bool guest = c->identity["userID"] == c->identity["loginCookie"];
    return u"[{\"uid\":" + JsonString(c->identity["userID"]) + u",\"un\":" + JsonString(c->identity["displayName"]) +
           u",\"dpk\":" + JsonString(c->identity["devicePK"]) + u",\"aid\":-1,\"vid\":" + (c->videoOn ? Widen(std::to_string(kPreviewStream)) : u"-1") +
           u",\"h\":" + Flag(c->held) + u",\"m\":" + Flag(c->muted) + u",\"vc\":" + Flag(c->videoOn) +
           u",\"ac\":0,\"vs\":" + Flag(c->sharing) + u",\"isGuest\":" + Flag(guest) + u",\"isHost\":" + Flag(!guest) +
           u",\"location\":\"\",\"avatar\":null,\"dn\":" + JsonString(c->sharing ? c->shareDeviceName : ustring()) +
           u",\"guest_type\":\"native\"}]";
}

static int PostClientList(SlingshotConnection* c)
{
    ustring list = ClientList(c);
    Post(c, [c, list] { Notify<CookieStringCallback>(c, DidReceiveUpdatedClientList, kCookie, list.c_str()); });
    return 0;
}

// Sets one of the local user's flags (muted, held, sharing) and sends the changed client list.
static int SetUserFlag(SlingshotConnection* c, uint32_t cookie, bool SlingshotConnection::*flag, bool value)
{
    if (!Valid(c, cookie))
    {
        return -1;
    }
    c->*flag = value;
    return PostClientList(c);
}

// Mirroring goes to host:port with the AirPlay password; the local user is then sharing.
static int StartMirroring(SlingshotConnection* c, uint32_t cookie, const char16_t* host, uint16_t port, const char16_t* password)
{
    if (!Valid(c, cookie) || host == nullptr)
    {
        return -1;
    }
    c->identity["mirrorHost"] = host;
    c->identity["mirrorPassword"] = Text(password);
    c->settings["mirrorPort"] = port;
    return SetUserFlag(c, cookie, &SlingshotConnection::sharing, true);
}

static int SetSetting(SlingshotConnection* c, uint32_t cookie, const char* name, uint32_t value)
{
    if (!Valid(c, cookie))
    {
        return -1;
    }
    c->settings[name] = value;
    return 0;
}

static int SetIdentity(SlingshotConnection* c, uint32_t cookie, const char* name, const char16_t* value)
{
    if (!Valid(c, cookie) || value == nullptr)
    {
        return -1;
    }
    c->identity[name] = value;
    return 0;
}

static int AddFormat(SlingshotConnection* c, uint32_t cookie, Format format)
{
    if (!Valid(c, cookie) || format.location + format.length > c->document.size())
    {
        return -1;
    }
    c->formats.push_back(format);
    return 0;
}

static fs::path DefaultDownloadsPath(SlingshotConnection* c)
{
    if (!c->downloadsPath.empty())
    {
        return fs::path(c->downloadsPath);
    }
    const char* home = std::getenv("USERPROFILE");
    if (home == nullptr)
    {
        home = std::getenv("HOME");
    }
    return home == nullptr ? fs::temp_directory_path() : fs::path(home) / "Downloads";
}

SLINGSHOT_EXPORT SlingshotConnection* SLINGSHOT_CALL ConnectionNew()
{
    SlingshotConnection* c = new SlingshotConnection();
    c->worker = std::thread(RunNotifications, c);
    return c;
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionRegisterCallback(SlingshotConnection* c, int notification, void* callback)
{
    if (c == nullptr || notification < 0 || notification >= NotificationCount)
    {
        return -1;
    }
    c->callbacks[notification] = callback;
    return 0;
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionCreate(SlingshotConnection* c, uint32_t* connectionCookie, const char16_t* host, uint16_t port,
    const char16_t* sessionID, const char16_t* userID, const char16_t* loginCookie, const char16_t* displayName,
    const char16_t* deviceName, const char16_t* deviceID, const char16_t* devicePK, const char16_t* password)
{
    *connectionCookie = 0;
    if (c == nullptr || c->created || sessionID == nullptr || devicePK == nullptr)
    {
        return -1;
    }
    c->identity = {{"host", Text(host)}, {"sessionID", Text(sessionID)}, {"userID", Text(userID)},
                   {"loginCookie", Text(loginCookie)}, {"displayName", Text(displayName)}, {"deviceName", Text(deviceName)},
                   {"deviceID", Text(deviceID)}, {"devicePK", Text(devicePK)}, {"password", Text(password)}};
    c->settings["port"] = port;
    c->created = true;
    *connectionCookie = kCookie;
    Notify<CookieCallback>(c, DidConnect, kCookie);
    return 0;
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionDestroy(SlingshotConnection* c, uint32_t connectionCookie)
{
    if (c == nullptr || (c->created && connectionCookie != kCookie))
    {
        return -1;
    }
    {
        std::lock_guard<std::mutex> guard(c->lock);
        c->quit = true;
        c->wake.notify_one();
    }
    if (c->worker.get_id() == std::this_thread::get_id())
    {
        c->worker.detach();
        return -1;
    }
    c->worker.join();
    delete c;
    return 0;
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionStart(SlingshotConnection* c, uint32_t connectionCookie)
{
    if (!Valid(c, connectionCookie) || c->started)
    {
        return -1;
    }
    c->started = true;
    Post(c, [c] { Notify<CookieCallback>(c, DidStart, kCookie); });
    return PostClientList(c);
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionStop(SlingshotConnection* c, uint32_t connectionCookie)
{
    if (!Valid(c, connectionCookie))
    {
        return -1;
    }
    std::lock_guard<std::mutex> guard(c->lock);
    if (c->stopped)
    {
        return -1;
    }
    // Notifications still waiting are dropped: after the stop only ConnectionDidStop comes.
    c->queue.clear();
    c->queue.push_back([c] { Notify<CookieCallback>(c, DidStop, kCookie); });
    c->wake.notify_one();
    c->stopped = true;
    c->started = false;
    return 0;
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionSetClientInfo(SlingshotConnection* c, uint32_t connectionCookie, const char16_t* clientBuild,
    const char16_t* clientVersion, const char16_t* operatingSystem, const char16_t* hardware)
{
    if (!Valid(c, connectionCookie))
    {
        return -1;
    }
    c->identity["clientBuild"] = Text(clientBuild);
    c->identity["clientVersion"] = Text(clientVersion);
    c->identity["operatingSystem"] = Text(operatingSystem);
    c->identity["hardware"] = Text(hardware);
    return 0;
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionSendChatMessage(SlingshotConnection* c, uint32_t connectionCookie, const char16_t* message)
{
    if (!Valid(c, connectionCookie) || message == nullptr)
    {
        return -1;
    }
    // The client unescapes what it receives, so backslashes travel escaped.
    ustring text;
    for (const char16_t* p = message; *p != 0; p++)
    {
        text += *p;
        if (*p == u'\\')
        {
            text += u'\\';
        }
    }
    ustring from = c->identity["displayName"];
    int32_t devicePK = std::atoi(Narrow(c->identity["devicePK"]).c_str());
    double now = std::chrono::duration<double>(std::chrono::system_clock::now().time_since_epoch()).count();
    Post(c, [c, text, from, now, devicePK] {
        Notify<ChatMessageCallback>(c, DidReceiveChatMessage, kCookie, text.c_str(), from.c_str(), now, devicePK);
    });
    return 0;
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionDisconnectSharingDevice(SlingshotConnection* c, uint32_t connectionCookie)
{
    return SetUserFlag(c, connectionCookie, &SlingshotConnection::sharing, false);
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionLocallyMuteUser(SlingshotConnection* c, uint32_t connectionCookie, const char16_t* devicePK, uint32_t mute)
{
    if (!Valid(c, connectionCookie) || devicePK == nullptr)
    {
        return -1;
    }
    c->settings["locallyMuted:" + Narrow(devicePK)] = mute;
    return 0;
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionHold(SlingshotConnection* c, uint32_t connectionCookie)
{
    return SetUserFlag(c, connectionCookie, &SlingshotConnection::held, true);
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionUnhold(SlingshotConnection* c, uint32_t connectionCookie)
{
    return SetUserFlag(c, connectionCookie, &SlingshotConnection::held, false);
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionMute(SlingshotConnection* c, uint32_t connectionCookie)
{
    return SetUserFlag(c, connectionCookie, &SlingshotConnection::muted, true);
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionUnmute(SlingshotConnection* c, uint32_t connectionCookie)
{
    return SetUserFlag(c, connectionCookie, &SlingshotConnection::muted, false);
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionSetHidesMouseCursorWhileMirroring(SlingshotConnection* c, uint32_t connectionCookie, uint32_t hide)
{
    return SetSetting(c, connectionCookie, "hidesMouseCursorWhileMirroring", hide);
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionSetHidesSlingshotWhileMirroring(SlingshotConnection* c, uint32_t connectionCookie, uint32_t hide)
{
    return SetSetting(c, connectionCookie, "hidesSlingshotWhileMirroring", hide);
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionSetDisconnectMirroringWhenApplicationBecomesUnavailable(SlingshotConnection* c, uint32_t connectionCookie, uint32_t shouldDisconnect)
{
    return SetSetting(c, connectionCookie, "disconnectMirroringWhenApplicationBecomesUnavailable", shouldDisconnect);
}

// Only the local user is in this session, so no other participant has a request to answer.
SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionRespondToPermissionToShare(SlingshotConnection* c, uint32_t connectionCookie, const char16_t* devicePK, uint32_t allowed)
{
    return -1;
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionSetShowsMirroredDevice(SlingshotConnection* c, uint32_t connectionCookie, uint32_t enabled)
{
    return SetSetting(c, connectionCookie, "showsMirroredDevice", enabled);
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionSetShareDeviceName(SlingshotConnection* c, uint32_t connectionCookie, const char16_t* deviceName)
{
    if (!Valid(c, connectionCookie) || deviceName == nullptr)
    {
        return -1;
    }
    c->shareDeviceName = deviceName;
    return c->sharing ? PostClientList(c) : 0;
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionShareDeviceStart(SlingshotConnection* c, uint32_t connectionCookie, const char16_t* mdnsRecords)
{
    if (SetIdentity(c, connectionCookie, "mdnsRecords", mdnsRecords) != 0)
    {
        return -1;
    }
    return SetUserFlag(c, connectionCookie, &SlingshotConnection::sharing, true);
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionShareDeviceStop(SlingshotConnection* c, uint32_t connectionCookie)
{
    return SetUserFlag(c, connectionCookie, &SlingshotConnection::sharing, false);
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionShareDesktopStart(SlingshotConnection* c, uint32_t connectionCookie, uint32_t desktopIndex,
    const char16_t* host, uint16_t port, const char16_t* password)
{
    return desktopIndex == 0 ? StartMirroring(c, connectionCookie, host, port, password) : -1;
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionShareDesktopStop(SlingshotConnection* c, uint32_t connectionCookie, uint32_t desktopIndex)
{
    return SetUserFlag(c, connectionCookie, &SlingshotConnection::sharing, false);
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionShareAppStart(SlingshotConnection* c, uint32_t connectionCookie, const char16_t* host,
    uint16_t port, const char16_t* password, int64_t appHWND)
{
    return appHWND == kStandInWindow ? StartMirroring(c, connectionCookie, host, port, password) : -1;
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionShareAppStop(SlingshotConnection* c, uint32_t connectionCookie)
{
    return SetUserFlag(c, connectionCookie, &SlingshotConnection::sharing, false);
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionAudioSendStart(SlingshotConnection* c, uint32_t connectionCookie, const char16_t* host,
    uint16_t port, const char16_t* password)
{
    if (SetIdentity(c, connectionCookie, "audioHost", host) != 0)
    {
        return -1;
    }
    c->identity["audioPassword"] = Text(password);
    c->settings["audioPort"] = port;
    return SetSetting(c, connectionCookie, "audioSending", 1);
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionAudioSendStop(SlingshotConnection* c, uint32_t connectionCookie)
{
    return SetSetting(c, connectionCookie, "audioSending", 0);
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionAudioStartRecording(SlingshotConnection* c, uint32_t connectionCookie)
{
    return SetSetting(c, connectionCookie, "audioRecording", 1);
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionAudioReceiveStart(SlingshotConnection* c, uint32_t connectionCookie)
{
    return SetSetting(c, connectionCookie, "audioReceiving", 1);
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionAudioReceiveStop(SlingshotConnection* c, uint32_t connectionCookie)
{
    return SetSetting(c, connectionCookie, "audioReceiving", 0);
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionSetDefaultDownloadsPath(SlingshotConnection* c, uint32_t connectionCookie, const char16_t* path)
{
    if (!Valid(c, connectionCookie) || path == nullptr)
    {
        return -1;
    }
    c->downloadsPath = path;
    return 0;
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionCancelFileDownload(SlingshotConnection* c, uint32_t connectionCookie, uint32_t fileID)
{
    if (!Valid(c, connectionCookie))
    {
        return -1;
    }
    std::lock_guard<std::mutex> guard(c->lock);
    return c->pendingDownloads.erase(fileID) == 1 ? 0 : -1;
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionCancelFileUpload(SlingshotConnection* c, uint32_t connectionCookie, uint32_t fileID)
{
    return Valid(c, connectionCookie) && c->files.erase(fileID) == 1 ? 0 : -1;
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionUploadFile(SlingshotConnection* c, uint32_t connectionCookie, const char16_t* fileName, const char16_t* filePath)
{
    if (!Valid(c, connectionCookie) || fileName == nullptr || filePath == nullptr)
    {
        return -1;
    }
    uint32_t fileID = c->nextFileID++;
    SessionFile file = {fileName, filePath};
    std::error_code error;
    uint32_t size = (uint32_t)fs::file_size(fs::path(file.path), error);
    bool readable = !error && fs::is_regular_file(fs::path(file.path), error);
    if (readable)
    {
        c->files[fileID] = file;
    }
    ustring owner = c->identity["userID"], devicePK = c->identity["devicePK"];
    Post(c, [c, fileID, file, size, owner, devicePK, readable] {
        Notify<FileInfoCallback>(c, DidReceiveFileInfo, kCookie, fileID, file.name.c_str(), file.path.c_str(), size,
                                 owner.c_str(), devicePK.c_str(), kStatusUploading);
        if (!readable)
        {
            Notify<CookieUIntCallback>(c, DidReceiveFileUploadFailed, kCookie, fileID);
            return;
        }
        Notify<CookieUIntUIntCallback>(c, DidReceiveFileProgress, kCookie, fileID, 0u);
        Notify<CookieUIntUIntCallback>(c, DidReceiveFileProgress, kCookie, fileID, 100u);
        Notify<CookieUIntCallback>(c, DidReceiveFileUploadComplete, kCookie, fileID);
    });
    return 0;
}

// Copies the file to downloadPath (a folder, or the file's full path), or to the default downloads folder.
SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionDownloadFile(SlingshotConnection* c, uint32_t connectionCookie, uint32_t fileID, const char16_t* downloadPath)
{
    if (!Valid(c, connectionCookie) || c->files.count(fileID) == 0)
    {
        return -1;
    }
    SessionFile file = c->files[fileID];
    fs::path target = downloadPath == nullptr ? DefaultDownloadsPath(c) : fs::path(ustring(downloadPath));
    std::error_code error;
    if (downloadPath == nullptr || fs::is_directory(target, error))
    {
        target /= fs::path(file.name);
    }
    {
        std::lock_guard<std::mutex> guard(c->lock);
        c->pendingDownloads.insert(fileID);
    }
    Post(c, [c, fileID, file, target] {
        {
            std::lock_guard<std::mutex> guard(c->lock);
            if (c->pendingDownloads.erase(fileID) == 0)
            {
                return;
            }
        }
        Notify<CookieUIntUIntCallback>(c, DidReceiveFileProgress, kCookie, fileID, 0u);
        std::error_code copyError;
        fs::create_directories(target.parent_path(), copyError);
        fs::copy_file(fs::path(file.path), target, fs::copy_options::overwrite_existing, copyError);
        if (copyError)
        {
            Notify<CookieUIntCallback>(c, DidReceiveFileDownloadFailed, kCookie, fileID);
            return;
        }
        ustring path = target.u16string();
        Notify<CookieUIntUIntCallback>(c, DidReceiveFileProgress, kCookie, fileID, 100u);
        Notify<CookieUIntStringCallback>(c, DidReceiveFileDownloadComplete, kCookie, fileID, path.c_str());
    });
    return 0;
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionDeleteFile(SlingshotConnection* c, uint32_t connectionCookie, uint32_t fileID)
{
    if (!Valid(c, connectionCookie) || c->files.erase(fileID) == 0)
    {
        return -1;
    }
    Post(c, [c, fileID] { Notify<CookieUIntCallback>(c, DidReceiveFileDeletionNotice, kCookie, fileID); });
    return 0;
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionDocumentContentChangeAppend(SlingshotConnection* c, uint32_t connectionCookie,
    const char16_t* contentChange, uint32_t atLocation, uint32_t withLength)
{
    if (!Valid(c, connectionCookie) || contentChange == nullptr || atLocation > c->document.size())
    {
        return -1;
    }
    c->document.insert(atLocation, contentChange);
    return 0;
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionDocumentContentChangeReplace(SlingshotConnection* c, uint32_t connectionCookie,
    const char16_t* contentChange, uint32_t atLocation, uint32_t withLength)
{
    if (!Valid(c, connectionCookie) || contentChange == nullptr || atLocation + withLength > c->document.size())
    {
        return -1;
    }
    c->document.replace(atLocation, withLength, contentChange);
    return 0;
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionDocumentContentChangeDelete(SlingshotConnection* c, uint32_t connectionCookie,
    uint32_t atLocation, uint32_t withLength)
{
    if (!Valid(c, connectionCookie) || atLocation + withLength > c->document.size())
    {
        return -1;
    }
    c->document.erase(atLocation, withLength);
    return 0;
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionDocumentRequestLocalDocument(SlingshotConnection* c, uint32_t connectionCookie)
{
    if (!Valid(c, connectionCookie))
    {
        return -1;
    }
    ustring document = c->document;
    Post(c, [c, document] {
        Notify<DocumentChangeCallback>(c, DidReceiveDocumentCurrentDocument, kCookie, document.c_str(), 0u, (uint32_t)document.size());
    });
    return 0;
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionDocumentFormatChange(SlingshotConnection* c, uint32_t connectionCookie, int isBold,
    int isItalic, int isUnderline, uint32_t atLocation, uint32_t withLength)
{
    return AddFormat(c, connectionCookie, {isBold, isItalic, isUnderline, atLocation, withLength});
}

// In the toggles, -1 leaves the other two styles of the range as they were.
SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionDocumentFormatChangeToggleBold(SlingshotConnection* c, uint32_t connectionCookie, int isBold,
    uint32_t atLocation, uint32_t withLength)
{
    return AddFormat(c, connectionCookie, {isBold, -1, -1, atLocation, withLength});
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionDocumentFormatChangeToggleItalic(SlingshotConnection* c, uint32_t connectionCookie, int isItalic,
    uint32_t atLocation, uint32_t withLength)
{
    return AddFormat(c, connectionCookie, {-1, isItalic, -1, atLocation, withLength});
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionDocumentFormatChangeToggleUnderline(SlingshotConnection* c, uint32_t connectionCookie, int isUnderline,
    uint32_t atLocation, uint32_t withLength)
{
    return AddFormat(c, connectionCookie, {-1, -1, isUnderline, atLocation, withLength});
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionDocumentSetDefaultFormat(SlingshotConnection* c, uint32_t connectionCookie, int isBold,
    int isItalic, int isUnderline)
{
    if (!Valid(c, connectionCookie))
    {
        return -1;
    }
    c->defaultFormat = {isBold, isItalic, isUnderline, 0, 0};
    return 0;
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionSetStreamDisabled(SlingshotConnection* c, uint32_t connectionCookie, uint32_t muteSelf,
    uint32_t muteAllAudio, uint32_t hideSharedWebcams, uint32_t hideSharedScreens)
{
    SetSetting(c, connectionCookie, "muteSelf", muteSelf);
    SetSetting(c, connectionCookie, "muteAllAudio", muteAllAudio);
    SetSetting(c, connectionCookie, "hideSharedWebcams", hideSharedWebcams);
    return SetSetting(c, connectionCookie, "hideSharedScreens", hideSharedScreens);
}

static int SelectDevice(SlingshotConnection* c, uint32_t connectionCookie, const char16_t* id, const ustring& known, ustring& selected, uint32_t* status)
{
    *status = 0;
    if (!Valid(c, connectionCookie) || id == nullptr || known != id)
    {
        return -1;
    }
    selected = id;
    *status = 1;
    return 0;
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionSetAudioInputDevice(SlingshotConnection* c, uint32_t connectionCookie, const char16_t* deviceID, uint32_t* status)
{
    return SelectDevice(c, connectionCookie, deviceID, kMicrophone, c->audioInput, status);
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionSetAudioOutputDevice(SlingshotConnection* c, uint32_t connectionCookie, const char16_t* deviceID, uint32_t* status)
{
    return SelectDevice(c, connectionCookie, deviceID, kSpeaker, c->audioOutput, status);
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionSetVideoDevice(SlingshotConnection* c, uint32_t connectionCookie, const char16_t* deviceLink, uint32_t* status)
{
    return SelectDevice(c, connectionCookie, deviceLink, kCamera, c->videoDevice, status);
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionVideoIsStarted(SlingshotConnection* c, uint32_t connectionCookie, int32_t* videoState)
{
    *videoState = Valid(c, connectionCookie) && c->videoOn ? 1 : 0;
    return Valid(c, connectionCookie) ? 0 : -1;
}

// The stand-in camera gives one plain grey BGRA frame for the local preview, stream 255.
SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionVideoStart(SlingshotConnection* c, uint32_t connectionCookie, uint32_t* status)
{
    *status = 0;
    if (!Valid(c, connectionCookie) || c->videoDevice.empty() || c->videoOn)
    {
        return -1;
    }
    c->frame.assign(kFrameWidth * kFrameHeight * 4, 0x80);
    for (size_t alpha = 3; alpha < c->frame.size(); alpha += 4)
    {
        c->frame[alpha] = 0xFF;
    }
    c->frameDirty = 1;
    c->videoOn = true;
    *status = 1;
    ustring devicePK = c->identity["devicePK"];
    Post(c, [c, devicePK] {
        Notify<VideoWindowCallback>(c, DidReceiveVideoWindow, kCookie, (intptr_t)0, (int32_t)kPreviewStream,
                                    (float)kFrameWidth, (float)kFrameHeight, devicePK.c_str(), 0);
    });
    return PostClientList(c);
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionVideoStop(SlingshotConnection* c, uint32_t connectionCookie, uint32_t* status)
{
    *status = 0;
    if (!Valid(c, connectionCookie) || !c->videoOn)
    {
        return -1;
    }
    c->videoOn = false;
    *status = 1;
    Post(c, [c] { Notify<CookieIntCallback>(c, DidStopVideoWindow, kCookie, (int32_t)kPreviewStream); });
    return PostClientList(c);
}

static void KeepDevices(SlingshotConnection* c, std::vector<ustring> names, std::vector<ustring> ids,
                        std::vector<uint32_t> firstFlags, std::vector<uint32_t> secondFlags)
{
    c->names = std::move(names);
    c->ids = std::move(ids);
    c->firstFlags = std::move(firstFlags);
    c->secondFlags = std::move(secondFlags);
    c->namePointers.clear();
    c->idPointers.clear();
    for (size_t i = 0; i < c->names.size(); i++)
    {
        c->namePointers.push_back(c->names[i].c_str());
        c->idPointers.push_back(c->ids[i].c_str());
    }
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionEnumerateAudioDevices(SlingshotConnection* c, uint32_t connectionCookie, uint32_t* count,
    const char16_t*** names, const char16_t*** ids, uint32_t** isInput, uint32_t** isSelected)
{
    if (!Valid(c, connectionCookie))
    {
        KeepDevices(c, {}, {}, {}, {});
    }
    else
    {
        KeepDevices(c, {u"Stand-in Microphone", u"Stand-in Speaker"}, {kMicrophone, kSpeaker}, {1, 0},
                    {c->audioInput == kMicrophone ? 1u : 0u, c->audioOutput == kSpeaker ? 1u : 0u});
    }
    *count = (uint32_t)c->names.size();
    *names = c->namePointers.data();
    *ids = c->idPointers.data();
    *isInput = c->firstFlags.data();
    *isSelected = c->secondFlags.data();
    return Valid(c, connectionCookie) ? 0 : -1;
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionEnumerateVideoDevices(SlingshotConnection* c, uint32_t connectionCookie, uint32_t* count,
    const char16_t*** names, const char16_t*** links, uint32_t** isDefault)
{
    if (!Valid(c, connectionCookie))
    {
        KeepDevices(c, {}, {}, {}, {});
    }
    else
    {
        KeepDevices(c, {u"Stand-in Camera"}, {kCamera}, {1}, {});
    }
    *count = (uint32_t)c->names.size();
    *names = c->namePointers.data();
    *links = c->idPointers.data();
    *isDefault = c->firstFlags.data();
    return Valid(c, connectionCookie) ? 0 : -1;
}

// Desktops: [{"name", "index", "rect"}], the rect as "x,y,width,height".
SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionShareDesktopEnumerateDesktops(SlingshotConnection* c, uint32_t connectionCookie,
    uint32_t* desktopsCount, const char16_t** json)
{
    *desktopsCount = Valid(c, connectionCookie) ? 1 : 0;
    c->json = Valid(c, connectionCookie) ? u"[{\"name\":\"Display 1\",\"index\":0,\"rect\":\"0,0,1920,1080\"}]" : u"[]";
    *json = c->json.c_str();
    return Valid(c, connectionCookie) ? 0 : -1;
}

SLINGSHOT_EXPORT int SLINGSHOT_CALL ConnectionGetVisibleAppWindows(SlingshotConnection* c, uint32_t connectionCookie, const char16_t** json)
{
    c->json = Valid(c, connectionCookie)
        ? u"[{\"HWND_int\":" + Widen(std::to_string(kStandInWindow)) + u",\"WindowName\":\"Stand-in Window\",\"AppName\":\"Stand-in App\"}]"
        : u"[]";
    *json = c->json.c_str();
    return Valid(c, connectionCookie) ? 0 : -1;
}

SLINGSHOT_EXPORT void* SLINGSHOT_CALL GetBackBuffer(SlingshotConnection* c, uint32_t streamID)
{
    return c != nullptr && streamID == kPreviewStream && c->videoOn ? c->frame.data() : nullptr;
}

// 1 once for each new frame of the stream, 0 after.
SLINGSHOT_EXPORT int SLINGSHOT_CALL GetBackBufferDirty(SlingshotConnection* c, uint32_t streamID)
{
    if (c == nullptr || streamID != kPreviewStream || !c->videoOn)
    {
        return 0;
    }
    int dirty = c->frameDirty;
    c->frameDirty = 0;
    return dirty;
}

SLINGSHOT_EXPORT void SLINGSHOT_CALL SetBackBufferPoint(SlingshotConnection* c, uint32_t streamID, int x, int y)
{
    if (c != nullptr && streamID == kPreviewStream)
    {
        c->pointX = x;
        c->pointY = y;
    }
}
