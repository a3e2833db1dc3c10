namespace SlingshotNative
{
    // The native engine's connection object; managed code only holds pointers to it.
    public struct SlingshotConnection
    {
    }
}
