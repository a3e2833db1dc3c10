/*
 * Kinds of text change: add, remove, replace, or a whole current document.
 */
namespace SlingshotWPF.Code.Layout
{
    public enum RCChangeType
    {
        ChangeTypeAdd, ChangeTypeRemove, ChangeTypeReplace, ChangeTypeCurrentDocument
    }
}
