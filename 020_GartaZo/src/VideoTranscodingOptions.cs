/*
 * Holds one video transcoding setting: a VideoTranscodingOptionList selector paired with its
 * string value, both set once in the constructor and exposed read-only.
 */
namespace GartaZo {
    public class VideoTranscodingOptions {
        private VideoTranscodingOptionList option;
        private string value;

        public VideoTranscodingOptionList VideoTranscodingOptionList {
            get { return option; }
        }

        public string Value {
            get { return value; }
        }

        public VideoTranscodingOptions(VideoTranscodingOptionList videoTranscodingOptionList, string value) {
            this.option = videoTranscodingOptionList;
            this.value = value;
        }
    }
}
