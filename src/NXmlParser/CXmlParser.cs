using System;
using System.Xml;
using NCommon;

namespace NXmlParser
{
    /// <summary>
    /// Reads and writes the application type of .mfx files. EventCall runs as a thread start and
    /// handles the event set before by SetEventCall, then reports XmlParserReady.
    /// </summary>
    public class CXmlParser : IDisposable
    {
        private readonly IPlayerApiXml iApi;
        private string iApplicationType = null;
        private TEventCall iEventCall = TEventCall.PrepareToOpenFile;

        public CXmlParser(IPlayerApiXml aApi)
        {
            iApi = aApi;
        }

        /// <summary>
        /// Application type written into the .mfx on SaveAsWindowsMedia
        /// </summary>
        public void SetApplicationType(string aAppType)
        {
            iApplicationType = aAppType;
        }

        /// <summary>
        /// Event handled by the next EventCall
        /// </summary>
        public void SetEventCall(TEventCall aEventCall)
        {
            iEventCall = aEventCall;
        }

        /// <summary>
        /// PrepareToOpenFile: the .mfx's application type goes to property OpenFile ("" for other
        /// files). SaveAsWindowsMedia: the application type is written into the .mfx.
        /// </summary>
        public void EventCall()
        {
            TEventCall eventcall = iEventCall;
            TError error = TError.NoError;
            string file = iApi.GetProperty<string>(TProperty.LoadedMediaFile);
            try
            {
                if (eventcall == TEventCall.PrepareToOpenFile)
                {
                    string apptype = "";
                    if (file.EndsWith(".mfx", StringComparison.OrdinalIgnoreCase))
                        apptype = ApplicationTypeNode(file).InnerText;
                    iApi.SetProperty<string>(TProperty.OpenFile, apptype);
                }
                else if (eventcall == TEventCall.SaveAsWindowsMedia)
                {
                    XmlNode node = ApplicationTypeNode(file);
                    node.InnerText = iApplicationType ?? "";
                    node.OwnerDocument.Save(file);
                }
            }
            catch (Exception)
            {
                error = TError.InvalidFileFormat_59;
            }
            iApi.XmlParserReady(error, eventcall);
        }

        /// <summary>
        /// The ApplicationType element of the .mfx, made when it has none.
        /// </summary>
        private static XmlNode ApplicationTypeNode(string aFile)
        {
            XmlDocument mfx = new XmlDocument();
            mfx.Load(aFile);
            XmlNode node = mfx.DocumentElement.SelectSingleNode("ApplicationType");
            return node ?? mfx.DocumentElement.PrependChild(mfx.CreateElement("ApplicationType"));
        }

        public void Dispose()
        {
        }
    }
}
