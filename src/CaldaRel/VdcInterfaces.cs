/*
 * Declares the core project object contract. Objects serialize themselves into an XML element,
 * either fully or as a reference, and rebuild from XML by returning an object. They also get hooks
 * for project load, project save and being added to the store. Smaller interfaces cover update
 * calls, object state, a history-tracking flag and a simple logger.
 */
using System.Xml;
using System.ComponentModel;
using System.IO;

namespace CaldaRel
{
    public interface IVdcObject : INotifyPropertyChanged
    {
        void XmlSerialize(XmlElement parentelement, string newelementname, Serializer serializer, bool replaceobjectwithreference, System.ComponentModel.AttributeCollection attributes, FileInfo projectFileInfo);
        /// <summary>
        /// The list implementations return a new object here rather than filling the receiver.
        /// </summary>
        IVdcObject XmlDeSerialize(XmlElement xmlelement, Serializer serializer, System.ComponentModel.AttributeCollection attributes, FileInfo projectFileInfo);
        
        void DoAtProjectLoad();
        void DoAtProjectSave();
        void AddedToStore();
    }

    public interface I3D
    {
        void Update();
    }

    public interface I2D
    {
        void Update();
    }

    interface IObjectState
    {
        VdcBaseObject.ObjectStates ObjectState { get; set; }
    }

    public enum eTrackHistory
    {
        kTrackHistoryYes = 0,
        kTrackHistoryNo = 1
    }

    /// <summary>
    /// A very simple logger implementation.
    /// </summary>
    public interface IFileLogger
    {
        void Log(params object[] args);
        void LogLine(params object[] args);
    }
}
