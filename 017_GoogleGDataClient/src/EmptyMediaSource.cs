using System.IO;

namespace  Google.GData.Client
{
	/// <summary>
	/// Special MediaSource that returns a single zero byte and has length one
	/// </summary>
    public class EmptyMediaSource : MediaSource
    {
        /// <summary>
		/// constructors
		/// </summary>
		/// <param name="name"></param>
		/// <param name="contenttype"></param>
		public EmptyMediaSource(string name, string contenttype)
			: base(name, contenttype)
		{
        }

        /////////////////////////////////////////////////////////////////////////////
        /// <summary>Stream Data returns the content stream for the file, 
        /// the same as GetDataStream() 
        /// </summary>
        ///////////////////////////////////////////////////////////////////////////////
        public override Stream Data
        {
            get
            {
                // Each read of Data builds a fresh stream, so callers own and dispose what they
                // get.
                return GetDataStream();
            }
        }


        /////////////////////////////////////////////////////////////////////////////
        /// <summary>GetDataStream returns the content stream for the file,
        /// holding a single zero byte</summary>
        ///////////////////////////////////////////////////////////////////////////////
        public override Stream GetDataStream()
        {
            byte[] b = new byte[1];
            b[0] = 0;
            // The stream wraps the array with a fixed size, so writing past the one byte fails;
            // each call gives a new stream at position zero.
            MemoryStream m = new MemoryStream(b);
            return m;
        }

        /// <returns>1</returns>
        public override long ContentLength
        {
            get
            {
                // Must stay equal to the byte count GetDataStream yields, or a declared length and
                // the sent body disagree.
                return 1; 
            }
        }
    }
}
