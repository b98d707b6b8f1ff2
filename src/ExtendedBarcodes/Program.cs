/*
 * Reads up to eight positional command-line arguments, passes them to Recognizer.Decode and prints
 * the string it returns. Omitted trailing arguments default to an empty filename or zero.
 */
using System;
using TalvaZa;

namespace ExtendedBarcodes
{
    class Program
    {
        /// <summary>
        /// Each constant is the position of one argument in args, and each read below first checks
        /// args.Length against it.
        /// </summary>
        const int PARAM_FILENAME = 0;
        const int PARAM_DETECT_TYPE = 1;
        const int PARAM_PAGE_NUMBER = 2;
        const int PARAM_LEFT = 3;
        const int PARAM_TOP = 4;
        const int PARAM_WIDTH = 5;
        const int PARAM_HEIGHT = 6;
        const int PARAM_ROTATED = 7;

        static void Main(string[] args)
	    {
            string filename = args.Length > PARAM_FILENAME ? args[PARAM_FILENAME] : "";
            // Parsing throws on non-numeric text, so a malformed argument ends the program before
            // decoding.
            long detectType = args.Length > PARAM_DETECT_TYPE ? long.Parse(args[PARAM_DETECT_TYPE]) : 0;
            int pageNumber = args.Length > PARAM_PAGE_NUMBER ? int.Parse(args[PARAM_PAGE_NUMBER]) : 0;
            int left = args.Length > PARAM_LEFT ? int.Parse(args[PARAM_LEFT]) : 0;
            int top = args.Length > PARAM_TOP ? int.Parse(args[PARAM_TOP]) : 0;
            int width = args.Length > PARAM_WIDTH ? int.Parse(args[PARAM_WIDTH]) : 0; 
            int height = args.Length > PARAM_HEIGHT ? int.Parse(args[PARAM_HEIGHT]) : 0; 
            int rotated = args.Length > PARAM_ROTATED ? int.Parse(args[PARAM_ROTATED]) : 0;

            // Any nonzero rotated argument, such as 2, becomes true.
            string value = Recognizer.Decode(filename, left, top, width, height, detectType, pageNumber, rotated != 0, true);
            Console.WriteLine(value);
        }
    }
}
