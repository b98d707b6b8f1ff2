using System;
using TalvaZa;

namespace ExtendedBarcodes
{
    class Program
    {
        const int PARAM_FILENAME = 0;
        const int PARAM_DETECT_TYPE = 1;
        const int PARAM_IMAGE_SCALE_FACTOR = 2;
        const int PARAM_IMAGE_SHARPEN_TYPE = 3;
        const int PARAM_IMAGE_SHARPEN_PERCENT = 4;
        const int PARAM_IMAGE_SHARPEN_RADIUS = 5;
        const int PARAM_IMAGE_SHARPEN_THRESHOLD = 6;
        const int PARAM_DEBUG = 7;

        static void Main(string[] args)
	    {
            string filename = args.Length > PARAM_FILENAME ? args[PARAM_FILENAME] : "";
            long detectType = args.Length > PARAM_DETECT_TYPE ? long.Parse(args[PARAM_DETECT_TYPE]) : 0;
            int scaleFactor = args.Length > PARAM_IMAGE_SCALE_FACTOR ? int.Parse(args[PARAM_IMAGE_SCALE_FACTOR]) : 0;
            int altSharpenType = args.Length > PARAM_IMAGE_SHARPEN_TYPE ? int.Parse(args[PARAM_IMAGE_SHARPEN_TYPE]) : 0;
            int sharpenPercent = args.Length > PARAM_IMAGE_SHARPEN_PERCENT ? int.Parse(args[PARAM_IMAGE_SHARPEN_PERCENT]) : 0;
            int sharpenRadius = args.Length > PARAM_IMAGE_SHARPEN_RADIUS ? int.Parse(args[PARAM_IMAGE_SHARPEN_RADIUS]) : 0; 
            int sharpenThreshold = args.Length > PARAM_IMAGE_SHARPEN_THRESHOLD ? int.Parse(args[PARAM_IMAGE_SHARPEN_THRESHOLD]) : 0; 
            int debug = args.Length > PARAM_DEBUG ? int.Parse(args[PARAM_DEBUG]) : 0;

            string value = Recognizer.Decode(filename, altSharpenType, sharpenPercent, sharpenRadius, sharpenThreshold, detectType, scaleFactor, debug != 0, true);
            Console.WriteLine(value);
        }
    }
}
