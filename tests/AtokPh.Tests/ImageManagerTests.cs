/*
 * Checks that ImageManager chooses a pack resource URI for an image key according to the DPI, and
 * that an unknown key gives null.
 */
using System;
using Xunit;

namespace AtokPh.Tests
{
    public class ImageManagerTests
    {
        private const string PREFIX = "pack://application:,,,/Resources/";

        [Fact]
        public void PicksTheImageForTheDpi()
        {
            // WPF registers the pack scheme when it starts; the tests run without it.
            UriParser.Register(new GenericUriParser(GenericUriParserOptions.GenericAuthority), "pack", -1);

            // 120 DPI (125% scale) still gets the 100 image, while 144 and 192 DPI map exactly to
            // 150 and 200.
            Assert.Equal(PREFIX + "proof_history_option_100.png", ImageManager.GetPreferredImage("Setting", 120).OriginalString);
            Assert.Equal(PREFIX + "proof_history_option_150.png", ImageManager.GetPreferredImage("Setting", 144).OriginalString);
            Assert.Equal(PREFIX + "proof_history_option_200.png", ImageManager.GetPreferredImage("Setting", 192).OriginalString);
            Assert.Null(ImageManager.GetPreferredImage("Unknown", 96));
        }
    }
}
