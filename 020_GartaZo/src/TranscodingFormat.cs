/*
 * Builds a fixed catalogue of transcoding formats and offers lookups over it. Each format holds a
 * name, a description, an array of FileType values and an extension. The static constructor
 * creates every entry once through the private constructor, which registers each new instance in a
 * shared list, in creation order, and in a dictionary keyed by extension. The list and dictionary
 * initializers run before the static constructor body, so registration always finds both
 * collections ready. The three public static methods only read these two collections: one copies
 * the list, one looks up by extension, and one filters the list by FileType.
 */
using System;
using System.Collections.Generic;

namespace GartaZo
{
    /// <summary>
    /// A class that represents all the possible transcoding formats accepted
    /// by the Task API methods.  Each Transcoding Format has a name, description,
    /// type(s), and default file extension (that usually corresponds to one of
    /// the possible extensions 
    /// 
    /// For more information, see the official FFMPEG list of available video 
    /// and audio file formats list here: http://www.mplayerhq.hu/DOCS/tech/formats.txt
    /// </summary>
    public class TranscodingFormat
    {
        /// <summary>
        /// Holds every instance in the order the static constructor creates them, from THREE_GPP2
        /// to YUV4_MPEG_PIPE. Both the full listing and the FileType filter return entries in this
        /// order. Static field initializers run in textual order before the static constructor
        /// body, so this list exists by the time the private constructor calls Add on it.
        /// </summary>
        private static List<TranscodingFormat> transcodingFormats = new List<TranscodingFormat>();
        /// <summary>
        /// Maps an extension string to its single format using the default string comparer, so
        /// matching is exact and case-sensitive: "MTV" is a key but "mtv" is not. Dictionary.Add
        /// throws ArgumentException on a repeated key, so every extension registered in the static
        /// constructor has to be distinct, or type initialisation fails.
        /// </summary>
        private static Dictionary<string, TranscodingFormat> searchByExtension = new Dictionary<string, TranscodingFormat>();

        /// <summary>
        /// Each field from here to YUV4_MPEG_PIPE is assigned exactly once, inside the static
        /// constructor, and readonly blocks any later reassignment. Any access to these fields or
        /// to the static methods first runs the static constructor, so code outside the type never
        /// sees them unassigned.
        /// </summary>
        public static readonly TranscodingFormat THREE_GPP2;
        public static readonly TranscodingFormat THREE_GPP;
        public static readonly TranscodingFormat FOUR_XM;
        public static readonly TranscodingFormat MTV;
        public static readonly TranscodingFormat ROQ;
        public static readonly TranscodingFormat AAC;
        public static readonly TranscodingFormat AC3;
        public static readonly TranscodingFormat ADTS;
        public static readonly TranscodingFormat AIFF;
        public static readonly TranscodingFormat ALAW;
        public static readonly TranscodingFormat AMR;
        public static readonly TranscodingFormat APC;
        public static readonly TranscodingFormat ASF;
        public static readonly TranscodingFormat ASF_STREAM;
        public static readonly TranscodingFormat AU;
        public static readonly TranscodingFormat AVI;
        public static readonly TranscodingFormat AVS;
        public static readonly TranscodingFormat BETH_SOFT_VID;
        public static readonly TranscodingFormat C93;
        public static readonly TranscodingFormat DAUD;
        public static readonly TranscodingFormat DSICIN;
        public static readonly TranscodingFormat DTS;
        public static readonly TranscodingFormat DV;
        public static readonly TranscodingFormat DVD;
        public static readonly TranscodingFormat DXA;
        public static readonly TranscodingFormat EA;
        public static readonly TranscodingFormat FILM_CPK;
        public static readonly TranscodingFormat FLAC;
        public static readonly TranscodingFormat FLIC;
        public static readonly TranscodingFormat FLV;
        public static readonly TranscodingFormat GIF;
        public static readonly TranscodingFormat GXF;
        public static readonly TranscodingFormat H261;
        public static readonly TranscodingFormat H263;
        public static readonly TranscodingFormat H264;
        public static readonly TranscodingFormat ID_CIN;
        public static readonly TranscodingFormat IMAGE2;
        public static readonly TranscodingFormat IMAGE2_PIPE;
        public static readonly TranscodingFormat INGENIENT;
        public static readonly TranscodingFormat IP_MOVIE;
        public static readonly TranscodingFormat M4V;
        public static readonly TranscodingFormat MATROSKA;
        public static readonly TranscodingFormat MJPEG;
        public static readonly TranscodingFormat MM;
        public static readonly TranscodingFormat MMF;
        public static readonly TranscodingFormat Mov;
        public static readonly TranscodingFormat MP4;
        public static readonly TranscodingFormat M4A;
        public static readonly TranscodingFormat MJ2;
        public static readonly TranscodingFormat MP2;
        public static readonly TranscodingFormat MP3;
        public static readonly TranscodingFormat MPC;
        public static readonly TranscodingFormat MPEG;
        public static readonly TranscodingFormat MPEG1Video;
        public static readonly TranscodingFormat MPEG2Video;
        public static readonly TranscodingFormat MPEG_TS;
        public static readonly TranscodingFormat MPEG_TS_Raw;
        public static readonly TranscodingFormat MPEG_Video;
        public static readonly TranscodingFormat MP_Jpeg;
        public static readonly TranscodingFormat MU_LAW;
        public static readonly TranscodingFormat MXF;
        public static readonly TranscodingFormat NSV;
        public static readonly TranscodingFormat NUT;
        public static readonly TranscodingFormat NUV;
        public static readonly TranscodingFormat OGG;
        public static readonly TranscodingFormat PSP;
        public static readonly TranscodingFormat PSX_STR;
        public static readonly TranscodingFormat RAW_VIDEO;
        public static readonly TranscodingFormat RM;
        public static readonly TranscodingFormat S16BE;
        public static readonly TranscodingFormat S16lE;
        public static readonly TranscodingFormat S8;
        public static readonly TranscodingFormat SHN;
        public static readonly TranscodingFormat SMK;
        public static readonly TranscodingFormat SOL;
        public static readonly TranscodingFormat SVCD;
        public static readonly TranscodingFormat SWF;
        public static readonly TranscodingFormat THP;
        public static readonly TranscodingFormat TIERTEX_SEQ;
        public static readonly TranscodingFormat TTA;
        public static readonly TranscodingFormat TXD;
        public static readonly TranscodingFormat U16BE;
        public static readonly TranscodingFormat U16lE;
        public static readonly TranscodingFormat U8;
        public static readonly TranscodingFormat VC1;
        public static readonly TranscodingFormat VCD;
        public static readonly TranscodingFormat VMD;
        public static readonly TranscodingFormat VOB;
        public static readonly TranscodingFormat VOC;
        public static readonly TranscodingFormat WAV;
        public static readonly TranscodingFormat WC3_MOVIE;
        public static readonly TranscodingFormat WSAUD;
        public static readonly TranscodingFormat WSVQA;
        public static readonly TranscodingFormat WV;
        /// <summary>
        /// This is the last of 95 format fields. The static constructor creates one instance per
        /// field with 95 different extensions, so after initialisation the list and the dictionary
        /// each hold 95 entries.
        /// </summary>
        public static readonly TranscodingFormat YUV4_MPEG_PIPE;
        
        /// <summary>
        /// Name is display text only and does not identify a format. Several entries share one
        /// name, for example ASF and ASF_STREAM, or MP4, M4A and MJ2. Use Extension to tell entries
        /// apart.
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Can be the empty string. U16BE, U16lE and U8 are registered with "", so code that shows
        /// or parses this value cannot assume any text is present.
        /// </summary>
        public string Description
        {
            get { return description; }
        }

        /// <summary>
        /// Returns the array stored by the constructor, not a copy. A caller that writes into its
        /// elements changes what GetTranscodingFormatsByFileType matches for this format. Each
        /// block in the static constructor builds its own array, so such a write affects only one
        /// format.
        /// </summary>
        public FileType[] FileTypes
        {
            get { return fileTypes; }
        }

        /// <summary>
        /// Has no leading dot and is exactly the key this instance is stored under in
        /// searchByExtension. Passing it back to GetTranscodingFormatsByExtension therefore returns
        /// this same instance.
        /// </summary>
        public string Extension
        {
            get { return extension; }
        }

        /// <summary>
        /// These four fields are written only by the private constructor, and the properties above
        /// expose them read-only. Apart from the elements of the fileTypes array, a format's data
        /// stays fixed after type initialisation.
        /// </summary>
        private string name;
        private string description;
        private FileType[] fileTypes;
        private string extension;

        /// <summary>
        /// Being private, this constructor can only be called from the static constructor, so the
        /// catalogue cannot grow afterwards. Besides storing the four values, it registers the new
        /// instance in both static collections, so creating an entry and making it findable happen
        /// in one step. The arguments are not checked: a null extension would make Dictionary.Add
        /// throw ArgumentNullException.
        /// </summary>
        private TranscodingFormat(string name, string description, FileType[] fileTypes, string extension)
        {
            this.name = name;
            this.description = description;
            this.fileTypes = fileTypes;
            this.extension = extension;
            // Appending here ties the list order to the order of constructor calls in the static
            // constructor. That order is what GetAllTranscodingFormats and
            // GetTranscodingFormatsByFileType return.
            transcodingFormats.Add(this);
            // Runs after the list Add. If it throws on a repeated extension, the instance is
            // already in the list. The exception then escapes the static constructor, and later
            // uses of the type throw TypeInitializationException.
            searchByExtension.Add(extension, this);
        }

        /// <summary>
        /// Runs once, before the first use of any static member. Each block overwrites the four
        /// shared locals and passes them to the private constructor. The strings are immutable, so
        /// reusing the locals cannot change an earlier entry. A new FileType array is built for
        /// every block, so no two formats share one array.
        /// </summary>
        static TranscodingFormat()
        {
            // 3gp2 format
            string name = "3gp2 format";
            // This is the first entry created. THREE_GPP2 is therefore element 0 of
            // GetAllTranscodingFormats and the first result of a FileType.Video query.
            string description = "Multimedia over 3G mobile networks with the option for QCELP audio and Movie Fragments.";
            FileType[] fileTypes = new FileType[]{FileType.Video};
            // Stored without a dot. Both "3g2" and ".3g2" resolve to this entry, because the
            // lookup strips one leading dot before searching.
            string extension = "3g2";
            THREE_GPP2 = new TranscodingFormat(name, description, fileTypes, extension);

            // 3gp format
            name = "3gp format";
            // The second entry, so THREE_GPP directly follows THREE_GPP2 in the full listing and
            // in Video results. Its key "3gp" differs from "3g2", so the two never collide.
            description = "Multimedia over 3G mobile networks";
            fileTypes = new FileType[]{FileType.Video};
            extension = "3gp";
            THREE_GPP = new TranscodingFormat(name, description, fileTypes, extension);

            // 4X Technologies format
            name = "4X Technologies format";
            description = "Video intended for use in computer and console video games.";
            fileTypes = new FileType[]{FileType.Video};
            extension = "4xm";
            FOUR_XM = new TranscodingFormat(name, description, fileTypes, extension);

            // MTV format
            name = "MTV format";
            description = "Royalty free video format for inexpensive Chinese MP4 players.";
            fileTypes = new FileType[]{FileType.Video};
            // Stored in upper case. Since the dictionary compares case-sensitively, only "MTV" or
            // ".MTV" find this entry, and "mtv" throws KeyNotFoundException.
            extension = "MTV";
            MTV = new TranscodingFormat(name, description, fileTypes, extension);

            // Id RoQ format
            name = "Id RoQ format";
            description = "Video intended for use in computer and console video games.";
            fileTypes = new FileType[]{FileType.Video};
            // A mixed-case key. "RoQ" matches, while "roq" and "ROQ" throw KeyNotFoundException.
            extension = "RoQ";
            ROQ = new TranscodingFormat(name, description, fileTypes, extension);

            // ADTS AAC
            name = "ADTS AAC";
            description = "A standardized, lossy compression and encoding scheme for digital audio.";
            // The first Audio-only entry. A FileType.Audio query therefore begins AAC, AC3, ADTS,
            // AIFF, ALAW, AMR, APC, following creation order.
            fileTypes = new FileType[]{FileType.Audio};
            extension = "aac";
            AAC = new TranscodingFormat(name, description, fileTypes, extension);

            // Raw ac3
            name = "Raw ac3";
            description = "Dolby Digital audio format";
            fileTypes = new FileType[]{FileType.Audio};
            extension = "ac3";
            AC3 = new TranscodingFormat(name, description, fileTypes, extension);

            // ADTS AAC
            name = "ADTS AAC";
            description = "A standardized, lossy compression and encoding scheme for digital audio.";
            fileTypes = new FileType[]{FileType.Audio};
            // Shares its name and description with the AAC entry, so only the extension tells them
            // apart. Each is a separate element in the full list and in Audio results.
            extension = "adts";
            ADTS = new TranscodingFormat(name, description, fileTypes, extension);

            // Audio IFF
            name = "Audio IFF";
            description = "Apple Computer audio file format.";
            fileTypes = new FileType[]{FileType.Audio};
            extension = "aiff";
            AIFF = new TranscodingFormat(name, description, fileTypes, extension);

            // pcm A law format
            name = "pcm A law format";
            description = "European digital communications systems audio file.";
            fileTypes = new FileType[]{FileType.Audio};
            extension = "alaw";
            ALAW = new TranscodingFormat(name, description, fileTypes, extension);

            // 3gpp amr file format
            name = "3gpp amr file format";
            description = "Audio over 3G mobile networks.";
            fileTypes = new FileType[]{FileType.Audio};
            extension = "amr";
            AMR = new TranscodingFormat(name, description, fileTypes, extension);

            // CRYO APC format
            name = "CRYO APC format";
            description = "Multimedia intended for use in some CRYO video games.";
            // The first of 15 entries that list both Audio and Video. APC, ASF, ASF_STREAM, MP4,
            // M4A, MJ2, MXF, PSP, PSX_STR, SWF, U16BE, U16lE, U8, VMD and VOB each appear in the
            // results of both an Audio and a Video query.
            fileTypes = new FileType[]{FileType.Audio, FileType.Video};
            extension = "apc";
            APC = new TranscodingFormat(name, description, fileTypes, extension);

            // ASF format
            name = "ASF format";
            description = "The file format used by Windows Media.";
            // Audio comes before Video in this array, while MP4 lists them the other way round.
            // The order has no effect, because the file-type filter checks every element of the
            // array.
            fileTypes = new FileType[]{FileType.Audio, FileType.Video};
            extension = "asf";
            ASF = new TranscodingFormat(name, description, fileTypes, extension);

            // ASF format
            name = "ASF format";
            description = "The file format used by Windows Media for streaming.";
            fileTypes = new FileType[]{FileType.Audio, FileType.Video};
            // The underscore is part of the key. "asf_stream" and "asf" are separate whole-string
            // keys, so the two ASF entries are reached by different extensions.
            extension = "asf_stream";
            ASF_STREAM = new TranscodingFormat(name, description, fileTypes, extension);

            // SUN AU Format
            name = "SUN AU Format";
            description = "Sun Microsystems audio file.";
            fileTypes = new FileType[]{FileType.Audio};
            extension = "au";
            AU = new TranscodingFormat(name, description, fileTypes, extension);

            // AVI format
            name = "AVI format";
            description = "Video for Windows.";
            fileTypes = new FileType[]{FileType.Video};
            extension = "avi";
            AVI = new TranscodingFormat(name, description, fileTypes, extension);

            // AVISynth
            name = "AVISynth";
            description = "Video intended for use in computer and console video games.";
            fileTypes = new FileType[]{FileType.Audio};
            extension = "avs";
            AVS = new TranscodingFormat(name, description, fileTypes, extension);

            // Bethesda Softworks 'Daggerfall' VID format
            name = "Bethesda Softworks 'Daggerfall' VID format";
            description = "Video intended for use in computer and console video games.";
            fileTypes = new FileType[]{FileType.Video};
            extension = "bethsoftvid";
            BETH_SOFT_VID = new TranscodingFormat(name, description, fileTypes, extension);

            // Interplay C93
            name = "Interplay C93";
            description = "Video intended for use in computer and console video games.";
            fileTypes = new FileType[]{FileType.Video};
            extension = "c93";
            C93 = new TranscodingFormat(name, description, fileTypes, extension);

            // D-Cinema audio format
            name = "D-Cinema audio format";
            description = "D-Cinema audio format.";
            fileTypes = new FileType[]{FileType.Audio};
            extension = "daud";
            DAUD = new TranscodingFormat(name, description, fileTypes, extension);

            // Delphine CIN format
            name = "Delphine CIN format";
            description = "Delphine Software International CIN format";
            fileTypes = new FileType[]{FileType.Video};
            extension = "dsicin";
            DSICIN = new TranscodingFormat(name, description, fileTypes, extension);

            // Raw dts
            name = "Raw dts";
            description = "Digital Theater System audio file.";
            fileTypes = new FileType[]{FileType.Audio};
            extension = "dts";
            DTS = new TranscodingFormat(name, description, fileTypes, extension);

            // DV video format
            name = "DV video format";
            description = "Digital Video format.";
            fileTypes = new FileType[]{FileType.Video};
            // A two-letter key. "dv" does not match "dvd" below, because dictionary lookup never
            // does prefix matching.
            extension = "dv";
            DV = new TranscodingFormat(name, description, fileTypes, extension);

            // MPEG2 PS format (DVD VOB)
            name = "MPEG2 PS format (DVD VOB)";
            description = "Video ready to burn to DVD";
            fileTypes = new FileType[]{FileType.Video};
            extension = "dvd";
            DVD = new TranscodingFormat(name, description, fileTypes, extension);

            // DXA
            name = "DXA";
            description = "Videos in the Amiga and Macintosh versions of the Feeble Files.";
            fileTypes = new FileType[]{FileType.Video};
            extension = "dxa";
            DXA = new TranscodingFormat(name, description, fileTypes, extension);

            // Electronic Arts Multimedia Format
            name = "Electronic Arts Multimedia Format";
            description = "Video intended for use in some Electronic Arts video games.";
            fileTypes = new FileType[]{FileType.Video};
            extension = "ea";
            EA = new TranscodingFormat(name, description, fileTypes, extension);

            // Sega FILM/CPK format
            name = "Sega FILM/CPK format";
            description = "Video intended for use in some Sega video games.";
            fileTypes = new FileType[]{FileType.Video};
            extension = "film_cpk";
            FILM_CPK = new TranscodingFormat(name, description, fileTypes, extension);

            // Raw flac
            name = "Raw flac";
            description = "Free lossless audio codec";
            fileTypes = new FileType[]{FileType.Audio};
            extension = "flac";
            FLAC = new TranscodingFormat(name, description, fileTypes, extension);

            // FLI/FLC/FLX animation format
            name = "FLI/FLC/FLX animation format";
            description = "FLI/FLC/FLX animation format";
            fileTypes = new FileType[]{FileType.Video};
            extension = "flic";
            FLIC = new TranscodingFormat(name, description, fileTypes, extension);

            // FLV format
            name = "FLV format";
            description = "Flash video format.";
            fileTypes = new FileType[]{FileType.Video};
            extension = "flv";
            FLV = new TranscodingFormat(name, description, fileTypes, extension);

            // GIF Animation
            name = "GIF Animation";
            description = "GIF Animation";
            // One of five Image entries: GIF, GXF, IMAGE2, IMAGE2_PIPE and MP_Jpeg. A
            // FileType.Image query returns exactly these five, in that order.
            fileTypes = new FileType[]{FileType.Image};
            extension = "gif";
            GIF = new TranscodingFormat(name, description, fileTypes, extension);

            // GXF format
            name = "GXF format";
            description = "GXF format";
            // GXF lists Image as its only type, so it appears in Image results and in no Audio or
            // Video results.
            fileTypes = new FileType[]{FileType.Image};
            extension = "gxf";
            GXF = new TranscodingFormat(name, description, fileTypes, extension);

            // Raw h261
            name = "Raw h261";
            description = "Raw h261";
            fileTypes = new FileType[]{FileType.Video};
            extension = "h261";
            H261 = new TranscodingFormat(name, description, fileTypes, extension);

            // Raw h263
            name = "Raw h263";
            description = "Raw h263";
            fileTypes = new FileType[]{FileType.Video};
            extension = "h263";
            H263 = new TranscodingFormat(name, description, fileTypes, extension);

            // Raw H264 video format
            name = "Raw H264 video format";
            description = "Raw H264 video format.";
            fileTypes = new FileType[]{FileType.Video};
            extension = "h264";
            H264 = new TranscodingFormat(name, description, fileTypes, extension);

            // Id CIN format
            name = "Id CIN format";
            description = "Id CIN format.";
            fileTypes = new FileType[]{FileType.Video};
            extension = "idcin";
            ID_CIN = new TranscodingFormat(name, description, fileTypes, extension);

            // Image2 sequence
            name = "Image2 sequence";
            description = "Image2 sequence.";
            fileTypes = new FileType[]{FileType.Image};
            // The key "image2" is distinct from "image2pipe" below. The dictionary matches whole
            // keys, so neither lookup ever returns the other entry.
            extension = "image2";
            IMAGE2 = new TranscodingFormat(name, description, fileTypes, extension);

            // Piped image2 sequence
            name = "Piped image2 sequence";
            description = "Piped image2 sequence.";
            fileTypes = new FileType[]{FileType.Image};
            extension = "image2pipe";
            IMAGE2_PIPE = new TranscodingFormat(name, description, fileTypes, extension);

            // Ingenient MJPEG
            name = "Ingenient MJPEG";
            description = "Ingenient MJPEG";
            fileTypes = new FileType[]{FileType.Video};
            extension = "ingenient";
            INGENIENT = new TranscodingFormat(name, description, fileTypes, extension);

            // Interplay MVE format
            name = "Interplay MVE format";
            description = "Interplay MVE format";
            fileTypes = new FileType[]{FileType.Video};
            extension = "ipmovie";
            IP_MOVIE = new TranscodingFormat(name, description, fileTypes, extension);

            // Raw MPEG4 video format
            name = "Raw MPEG4 video format";
            description = "Raw MPEG4 video format.";
            fileTypes = new FileType[]{FileType.Video};
            extension = "m4v";
            M4V = new TranscodingFormat(name, description, fileTypes, extension);

            // Matroska file format
            name = "Matroska file format";
            description = "Matroska file format.";
            fileTypes = new FileType[]{FileType.Video};
            extension = "matroska";
            // The key is the word "matroska", not a short suffix. A caller holding a file name has
            // to pass this exact text to find the entry.
            MATROSKA = new TranscodingFormat(name, description, fileTypes, extension);

            // MJPEG video
            name = "MJPEG video";
            description = "MJPEG video";
            fileTypes = new FileType[]{FileType.Video};
            extension = "mjpeg";
            MJPEG = new TranscodingFormat(name, description, fileTypes, extension);

            // American Laser Games MM format.
            name = "American Laser Games MM format.";
            description = "Multimedia intended for use in some video games.";
            fileTypes = new FileType[]{FileType.Video};
            extension = "mm";
            MM = new TranscodingFormat(name, description, fileTypes, extension);

            // MMF format
            name = "MMF format";
            description = "MMF format.";
            fileTypes = new FileType[]{FileType.Audio};
            extension = "mmf";
            MMF = new TranscodingFormat(name, description, fileTypes, extension);

            // MOV format
            name = "MOV format";
            description = "MOV format.";
            fileTypes = new FileType[]{FileType.Video};
            extension = "mov";
            // The field is named Mov in mixed case, but the key is lower-case "mov". The key, not
            // the field name, decides what a lookup matches.
            Mov = new TranscodingFormat(name, description, fileTypes, extension);

            // QuickTime/MPEG4/Motion JPEG 2000 format
            name = "QuickTime/MPEG4/Motion JPEG 2000 format";
            description = "QuickTime/MPEG4/Motion JPEG 2000 format";
            fileTypes = new FileType[]{FileType.Video, FileType.Audio};
            extension = "mp4";
            MP4 = new TranscodingFormat(name, description, fileTypes, extension);

            // QuickTime/MPEG4/Motion JPEG 2000 format
            name = "QuickTime/MPEG4/Motion JPEG 2000 format";
            description = "QuickTime/MPEG4/Motion JPEG 2000 format";
            fileTypes = new FileType[]{FileType.Video, FileType.Audio};
            extension = "m4a";
            // M4A shares name, description and file types with MP4 and MJ2. Only the extensions
            // "mp4", "m4a" and "mj2" tell the three apart.
            M4A = new TranscodingFormat(name, description, fileTypes, extension);

            // QuickTime/MPEG4/Motion JPEG 2000 format
            name = "QuickTime/MPEG4/Motion JPEG 2000 format";
            description = "QuickTime/MPEG4/Motion JPEG 2000 format";
            fileTypes = new FileType[]{FileType.Video, FileType.Audio};
            extension = "mj2";
            MJ2 = new TranscodingFormat(name, description, fileTypes, extension);

            // MPEG audio layer 2
            name = "MPEG audio layer 2";
            description = "MPEG audio layer 2";
            fileTypes = new FileType[]{FileType.Audio};
            extension = "mp2";
            MP2 = new TranscodingFormat(name, description, fileTypes, extension);

            // MP3
            name = "MP3";
            description = "MPEG audio layer 3.";
            fileTypes = new FileType[]{FileType.Audio};
            extension = "mp3";
            // A typical lookup: GetTranscodingFormatsByExtension(".mp3") strips the dot, looks up
            // "mp3" and returns this MP3 instance. Passing "MP3" throws KeyNotFoundException.
            MP3 = new TranscodingFormat(name, description, fileTypes, extension);

            // Musepack
            name = "Musepack";
            description = "Musepack audio.";
            fileTypes = new FileType[]{FileType.Audio};
            extension = "mpc";
            MPC = new TranscodingFormat(name, description, fileTypes, extension);

            // MPEG1 System format
            name = "MPEG1 System format";
            description = "MPEG1 System format.";
            fileTypes = new FileType[]{FileType.Audio};
            extension = "mpeg";
            MPEG = new TranscodingFormat(name, description, fileTypes, extension);

            // MPEG video
            name = "MPEG video";
            description = "MPEG video";
            fileTypes = new FileType[]{FileType.Video};
            extension = "mpeg1video";
            // "mpeg1video", "mpeg2video" and "mpegvideo" are three separate keys. Each lookup
            // needs the full string and returns a different instance.
            MPEG1Video = new TranscodingFormat(name, description, fileTypes, extension);

            // MPEG2 video
            name = "MPEG2 video";
            description = "MPEG2 video";
            fileTypes = new FileType[]{FileType.Video};
            extension = "mpeg2video";
            MPEG2Video = new TranscodingFormat(name, description, fileTypes, extension);

            // MPEG2 transport stream format
            name = "MPEG2 transport stream format";
            description = "MPEG2 transport stream format.";
            fileTypes = new FileType[]{FileType.Audio};
            extension = "mpegts";
            MPEG_TS = new TranscodingFormat(name, description, fileTypes, extension);

            // MPEG2 raw transport stream format
            name = "MPEG2 raw transport stream format";
            description = "MPEG2 raw transport stream format";
            fileTypes = new FileType[]{FileType.Audio};
            extension = "mpegtsraw";
            MPEG_TS_Raw = new TranscodingFormat(name, description, fileTypes, extension);

            // MPEG video
            name = "MPEG video";
            description = "MPEG video";
            fileTypes = new FileType[]{FileType.Video};
            extension = "mpegvideo";
            MPEG_Video = new TranscodingFormat(name, description, fileTypes, extension);

            // Mime multipart JPEG format
            name = "Mime multipart JPEG format";
            description = "Mime multipart JPEG format";
            fileTypes = new FileType[]{FileType.Image};
            extension = "mpjpeg";
            // The last of the five Image entries in creation order, so MP_Jpeg ends every
            // FileType.Image result.
            MP_Jpeg = new TranscodingFormat(name, description, fileTypes, extension);

            // PCM mu law format
            name = "PCM mu law format";
            description = "PCM mu law format";
            fileTypes = new FileType[]{FileType.Audio};
            extension = "mulaw";
            MU_LAW = new TranscodingFormat(name, description, fileTypes, extension);

            // MXF format
            name = "MXF format";
            description = "MXF format";
            // Lists Video before Audio. Because of the break in GetTranscodingFormatsByFileType,
            // an Audio query still adds MXF only once, after scanning both elements.
            fileTypes = new FileType[]{FileType.Video, FileType.Audio};
            extension = "mxf";
            MXF = new TranscodingFormat(name, description, fileTypes, extension);

            // NullSoft Video format
            name = "NullSoft Video format";
            description = "NullSoft Video format";
            fileTypes = new FileType[]{FileType.Video};
            extension = "nsv";
            NSV = new TranscodingFormat(name, description, fileTypes, extension);

            // Nut format
            name = "Nut format";
            description = "Nut format";
            fileTypes = new FileType[]{FileType.Video};
            extension = "nut";
            NUT = new TranscodingFormat(name, description, fileTypes, extension);

            // NuppelVideo format
            name = "NuppelVideo format";
            description = "NuppelVideo format";
            fileTypes = new FileType[]{FileType.Video};
            extension = "nuv";
            NUV = new TranscodingFormat(name, description, fileTypes, extension);

            // Ogg format
            name = "Ogg format";
            description = "Ogg format";
            fileTypes = new FileType[]{FileType.Audio};
            extension = "ogg";
            OGG = new TranscodingFormat(name, description, fileTypes, extension);

            // PSP mp4 format
            name = "PSP mp4 format";
            description = "PSP";
            // The description is just "PSP", identical to the field name. Display code gets that
            // short string from Description.
            fileTypes = new FileType[]{FileType.Audio, FileType.Video};
            extension = "psp";
            PSP = new TranscodingFormat(name, description, fileTypes, extension);

            // Sony Playstation STR format
            name = "Sony Playstation STR format";
            description = "Sony Playstation STR format";
            fileTypes = new FileType[]{FileType.Video, FileType.Audio};
            extension = "psxstr";
            PSX_STR = new TranscodingFormat(name, description, fileTypes, extension);

            // Raw video format
            name = "Raw video format";
            description = "Raw video format";
            fileTypes = new FileType[]{FileType.Video};
            extension = "rawvideo";
            RAW_VIDEO = new TranscodingFormat(name, description, fileTypes, extension);

            // RM format
            name = "RM format";
            description = "Real Media format.";
            fileTypes = new FileType[]{FileType.Audio};
            extension = "rm";
            RM = new TranscodingFormat(name, description, fileTypes, extension);

            // PCM signed 16 bit big endian format
            name = "PCM signed 16 bit big endian format";
            description = "PCM signed 16 bit big endian format";
            fileTypes = new FileType[]{FileType.Audio};
            extension = "s16be";
            S16BE = new TranscodingFormat(name, description, fileTypes, extension);

            // PCM signed 16 bit little endian format
            name = "PCM signed 16 bit little endian format";
            description = "PCM signed 16 bit little endian format";
            fileTypes = new FileType[]{FileType.Audio};
            extension = "s16le";
            // The field is spelled S16lE, but the key "s16le" is all lower case. The key decides
            // lookups, so "s16lE" would not match.
            S16lE = new TranscodingFormat(name, description, fileTypes, extension);

            // PCM signed 8 bit format
            name = "PCM signed 8 bit format";
            description = "PCM signed 8 bit format";
            fileTypes = new FileType[]{FileType.Audio};
            extension = "s8";
            S8 = new TranscodingFormat(name, description, fileTypes, extension);

            // Raw shorten
            name = "Raw shorten";
            description = "Raw shorten";
            fileTypes = new FileType[]{FileType.Audio};
            extension = "shn";
            SHN = new TranscodingFormat(name, description, fileTypes, extension);

            // Smacker Video
            name = "Smacker Video";
            description = "Smacker Video";
            fileTypes = new FileType[]{FileType.Video};
            extension = "smk";
            SMK = new TranscodingFormat(name, description, fileTypes, extension);

            // Sierra SOL Format
            name = "Sierra SOL Format";
            description = "Sierra SOL Format";
            fileTypes = new FileType[]{FileType.Audio};
            extension = "sol";
            SOL = new TranscodingFormat(name, description, fileTypes, extension);

            // MPEG2 PS format (VOB)
            name = "MPEG2 PS format (VOB)";
            description = "MPEG2 PS format (VOB)";
            fileTypes = new FileType[]{FileType.Video};
            extension = "svcd";
            SVCD = new TranscodingFormat(name, description, fileTypes, extension);

            // Flash format
            name = "Flash format";
            description = "Flash format";
            fileTypes = new FileType[]{FileType.Video, FileType.Audio};
            extension = "swf";
            SWF = new TranscodingFormat(name, description, fileTypes, extension);

            // THP
            name = "THP";
            description = "THP";
            fileTypes = new FileType[]{FileType.Audio};
            extension = "thp";
            THP = new TranscodingFormat(name, description, fileTypes, extension);

            // Tiertex Limited SEQ format
            name = "Tiertex Limited SEQ format";
            description = "Tiertex Limited SEQ format";
            fileTypes = new FileType[]{FileType.Video};
            extension = "tiertexseq";
            TIERTEX_SEQ = new TranscodingFormat(name, description, fileTypes, extension);

            // True-audio
            name = "True-audio";
            description = "True-audio";
            fileTypes = new FileType[]{FileType.Audio};
            extension = "tta";
            TTA = new TranscodingFormat(name, description, fileTypes, extension);

            // TXD format
            name = "TXD format";
            description = "TXD format";
            fileTypes = new FileType[]{FileType.Video};
            extension = "txd";
            TXD = new TranscodingFormat(name, description, fileTypes, extension);

            // PCM unsigned 16 bit big endian format
            name = "PCM unsigned 16 bit big endian format";
            // The empty description is stored as "", not null, so Description returns an empty
            // string for U16BE.
            description = "";
            fileTypes = new FileType[]{FileType.Video, FileType.Audio};
            extension = "u16be";
            U16BE = new TranscodingFormat(name, description, fileTypes, extension);

            // PCM unsigned 16 little endian format
            name = "PCM unsigned 16 little endian format";
            description = "";
            fileTypes = new FileType[]{FileType.Video, FileType.Audio};
            extension = "u16le";
            U16lE = new TranscodingFormat(name, description, fileTypes, extension);

            // PCM unsigned 8 bit format
            name = "PCM unsigned 8 bit format";
            description = "";
            // U8 repeats the pattern of the two entries above: an empty description and both Video
            // and Audio. All three appear in Audio and Video results.
            fileTypes = new FileType[]{FileType.Video, FileType.Audio};
            extension = "u8";
            U8 = new TranscodingFormat(name, description, fileTypes, extension);

            // Raw vc1
            name = "Raw vc1";
            description = "Raw vc1";
            fileTypes = new FileType[]{FileType.Video};
            extension = "vc1";
            VC1 = new TranscodingFormat(name, description, fileTypes, extension);

            // MPEG1 System format (VCD)
            name = "MPEG1 System format (VCD)";
            description = "MPEG1 System format (VCD)";
            fileTypes = new FileType[]{FileType.Video};
            extension = "vcd";
            VCD = new TranscodingFormat(name, description, fileTypes, extension);

            // Sierra VMD format
            name = "Sierra VMD format";
            description = "Sierra VMD format";
            fileTypes = new FileType[]{FileType.Video, FileType.Audio};
            extension = "vmd";
            VMD = new TranscodingFormat(name, description, fileTypes, extension);

            // MPEG2 PS format (VOB)
            name = "MPEG2 PS format (VOB)";
            description = "MPEG2 PS format (VOB)";
            // VOB and SVCD share a name and description, but SVCD lists only Video while VOB also
            // lists Audio. Only VOB appears in Audio results.
            fileTypes = new FileType[]{FileType.Audio, FileType.Video};
            extension = "vob";
            VOB = new TranscodingFormat(name, description, fileTypes, extension);

            // Creative Voice File format
            name = "Creative Voice File format";
            description = "Creative Voice File format";
            fileTypes = new FileType[]{FileType.Audio};
            extension = "voc";
            VOC = new TranscodingFormat(name, description, fileTypes, extension);

            // WAV format
            name = "WAV format";
            description = "WAV format";
            fileTypes = new FileType[]{FileType.Audio};
            extension = "wav";
            WAV = new TranscodingFormat(name, description, fileTypes, extension);

            // Wing Commander III movie format
            name = "Wing Commander III movie format";
            description = "Wing Commander III movie format";
            fileTypes = new FileType[]{FileType.Video};
            extension = "wc3movie";
            WC3_MOVIE = new TranscodingFormat(name, description, fileTypes, extension);

            // Westwood Studios audio format
            name = "Westwood Studios audio format";
            description = "Westwood Studios audio format";
            fileTypes = new FileType[]{FileType.Audio};
            extension = "wsaud";
            WSAUD = new TranscodingFormat(name, description, fileTypes, extension);

            // Westwood Studios audio format
            name = "Westwood Studios audio format";
            description = "Westwood Studios audio format";
            // WSVQA shares its name and description with WSAUD but lists Video rather than Audio.
            // A Video query returns WSVQA, and an Audio query returns WSAUD.
            fileTypes = new FileType[]{FileType.Video};
            extension = "wsvqa";
            WSVQA = new TranscodingFormat(name, description, fileTypes, extension);

            // WavPack
            name = "WavPack";
            description = "WavPack";
            fileTypes = new FileType[]{FileType.Audio};
            extension = "wv";
            // WV is the last Audio entry created, so it ends every FileType.Audio result.
            WV = new TranscodingFormat(name, description, fileTypes, extension);

            // YUV4MPEG pipe format
            name = "YUV4MPEG pipe format";
            description = "YUV4MPEG pipe format";
            fileTypes = new FileType[]{FileType.Video};
            extension = "yuv4mpegpipe";
            // The final entry created, so YUV4_MPEG_PIPE is the last element of
            // GetAllTranscodingFormats and of any FileType.Video result.
            YUV4_MPEG_PIPE = new TranscodingFormat(name, description, fileTypes, extension);
   
        }

        /// <summary>
        /// This method returns the full set of available transcoding formats.
        /// </summary>
        /// <returns>An array of all the TranscodingFormat objects available.</returns>
        public static TranscodingFormat[] GetAllTranscodingFormats()
        {
            // List.ToArray copies the 95 references into a new array. Callers can reorder or
            // overwrite that array without touching the registry, but the format instances
            // themselves are shared.
            return transcodingFormats.ToArray();
        }

        /// <summary>
        /// This method will get you a TranscodingFormat for the File Extension provided.
        /// </summary>
        /// <param name="extension">The extension to search for. Extensions should NOT have a "." with them.</param>
        /// <returns>The TranscodingFormat object that matches the File Extension provided.</returns>
        public static TranscodingFormat GetTranscodingFormatsByExtension(string extension)
        {
            // Strips one leading dot, so ".mp3" becomes "mp3", while "..mp3" becomes ".mp3" and
            // then finds no key. A lone "." has length 1, stays unchanged and reaches the
            // dictionary as ".". extension[0] is read before the length test, so an empty string
            // throws IndexOutOfRangeException and null throws NullReferenceException before any
            // lookup.
            if (extension[0] == '.' && extension.Length > 1)
                extension = extension.Substring(1);
            
            // The dictionary indexer throws KeyNotFoundException when nothing matches, instead of
            // returning null. Callers that want to handle a miss must catch it or check the
            // extension first. Matching is exact and case-sensitive: "mp3" returns MP3 and "Mp3"
            // throws.
            return searchByExtension[extension];
        }

        /// <summary>
        /// This method will get you all the TranscodingFormats that have a given File Type.
        /// </summary>
        /// <param name="fileType">The FileType to search for.</param>
        /// <returns>An array of TranscodingFormat objects with the FileType.</returns>
        public static TranscodingFormat[] GetTranscodingFormatsByFileType(FileType fileType)
        {
            // Matches are collected in registry order. When no format lists the requested type,
            // the method returns an empty array, not null.
            List<TranscodingFormat> matches = new List<TranscodingFormat>();

            // Scans every registered format, so the cost is the number of formats times their file
            // types, at most 95 × 2 for this catalogue.
            foreach (TranscodingFormat tf in transcodingFormats)
            {
                // Reads each format through the public FileTypes property, so any change a caller
                // has made to that shared array is reflected here.
                foreach (FileType ft in tf.FileTypes)
                {
                    // FileType values are compared by value with ==. For example, asking for
                    // FileType.Image matches GIF's single element and adds GIF.
                    if (ft == fileType)
                    {
                        matches.Add(tf);
                        // Stops scanning this format's types after the first match. A format is
                        // added at most once per query, even if its array listed the same FileType
                        // twice.
                        break;
                    }
                }
            }

            // Copies the matches into a new array. For example, FileType.Image yields five
            // elements, starting with GIF.
            return matches.ToArray();
        }
    }
}
