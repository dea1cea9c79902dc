// Stand-in for the DirectShow movie player (NDim): it plays nothing; it answers the open
// request and knows the player's filters as registered.
using System;
using System.IO;
using NCommon;

namespace NDim
{
    public class CDim : IDisposable
    {
        private static readonly string[] RegisteredFilters =
        {
            "DSP Filter", "Filter Graph", "MPEG Layer-3 Decoder", "WM ASF Reader", "Wave Parser", "File writer", "ACM Wrapper"
        };

        private readonly IPlayerApiDim iApi;

        public CDim(IPlayerApiDim aApi)
        {
            iApi = aApi;
        }

        /// <summary>
        /// True when the DirectShow filter of that name is registered.
        /// </summary>
        public bool IsFilterRegistered(string aFilter)
        {
            return Array.IndexOf(RegisteredFilters, aFilter) >= 0;
        }

        /// <summary>
        /// PrepareToOpenFile: answers DimReady, with FileNotFound_2 when LoadedMediaFile is missing.
        /// </summary>
        public void EventCall(TEventCall aEventCall, uint aPropertyContainer)
        {
            if (aEventCall != TEventCall.PrepareToOpenFile) return;
            string file = iApi.GetProperty<string>(TProperty.LoadedMediaFile);
            iApi.DimReady(File.Exists(file) ? TError.NoError : TError.FileNotFound_2, aEventCall);
        }

        public void Dispose()
        {
        }
    }
}
