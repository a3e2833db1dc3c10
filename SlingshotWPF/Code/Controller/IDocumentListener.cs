/*
 * Declares callbacks for shared-document events within a Session: whole-document content,
 * appended, deleted and replaced text, bold, italic and underline formatting, and revision data as
 * a JSON string. Edit and format callbacks give the span of their change as a uint location and
 * length, so neither can be negative.
 */
using System;

namespace SlingshotWPF.Code.Controller
{
    public interface IDocumentListener
    {
        void DidReceiveDocumentCurrentDocument(SlingshotWPF.Code.Bean.Session session, string contentChange, uint atLocation, uint withLength);
        void DidReceiveDocumentContentChangeAppend(SlingshotWPF.Code.Bean.Session session, string contentChange, uint atLocation, uint withLength);
        /// <summary>
        /// Delete carries no text, only the span to remove.
        /// </summary>
        void DidReceiveDocumentContentChangeDelete(SlingshotWPF.Code.Bean.Session session, uint atLocation, uint withLength);
        void DidReceiveDocumentContentChangeReplace(SlingshotWPF.Code.Bean.Session session, String contentChange, uint atLocation, uint withLength);
        void DidReceiveDocumentFormatChangeBold(SlingshotWPF.Code.Bean.Session session, bool isBold, uint atLocation, uint withLength);
        void DidReceiveDocumentFormatChangeItalic(SlingshotWPF.Code.Bean.Session session, bool isItalic, uint atLocation, uint withLength);
        void DidReceiveDocumentFormatChangeUnderline(SlingshotWPF.Code.Bean.Session session, bool isUnderline, uint atLocation, uint withLength);
        /** Revisions */
        void DidReceiveDocumentRevision(SlingshotWPF.Code.Bean.Session session, string json);
    }
}
