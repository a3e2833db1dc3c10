/// <summary>
/// Sharing modes declared in the global namespace, with kSharingNone as zero.
/// </summary>
public enum Sharing { kSharingNone, kSharingiOS, kSharingDesktop, kSharingApp };
