/*
 * Command-line tool that builds and checks image data for a convolutional network. Main takes a
 * method name from the first argument and calls the public static method of that name, passing the
 * remaining arguments as strings. GenerateImageData makes extra training images from each jpg: it
 * resizes it, makes rotated and blurred copies, and saves them. The other jobs send images to a
 * service client whose host comes from the "cnn_host" app setting, then either print the
 * prediction or save the returned image. The methods share no fields, and each file is handled on
 * its own.
 */
using System;
using MarketData.Utils;
using System.Configuration;
using System.IO;
using System.Linq;
using MarketData.CNNProcessing;

namespace CNNImageProcessor
{
    class Program
    {
        /// <summary>
        /// Runs augmentation on two fixed folder pairs: raw folder 0 into Data\0 and raw folder 1
        /// into Data\1. Main picks this overload when no folder arguments follow the method name.
        /// </summary>
        public static void GenerateImageData()
        {
            GenerateImageData("C:\\DeepLearningImageTests\\DeepLearningImageData\\RawData0",
                            "c:\\DeepLearningImageTests\\DeepLearningImageData\\Data\\0");
            GenerateImageData("C:\\DeepLearningImageTests\\DeepLearningImageData\\RawData1",
                            "c:\\DeepLearningImageTests\\DeepLearningImageData\\Data\\1");
        }

          /// <summary>
          /// Writes eight files for each input jpg: the original, L, R and U rotations, and a
          /// blurred copy of each (B1 to B4). Each suffix is appended to the part of the name that
          /// BetweenString returns from the text up to ".".
          /// </summary>
          public static void GenerateImageData(string inputFolder,string destinationFolder)
        {
            // One helper serves every file; each pass of the loop loads the next image into it
            // before resizing.
            ImageHelper helper = new ImageHelper();
            string[] files = Directory.GetFiles(ImageHelper.NativePath(inputFolder), "*.jpg");

            foreach (string file in files)
            {
                try
                {
                    string FILE_NAME = Path.GetFileName(file);
                    string DEST_FILE_NAME = destinationFolder + "\\" + FILE_NAME;
                    string DEST_FILE_NAME_LH = destinationFolder + "\\" + Utility.BetweenString(FILE_NAME, null, ".") + "L.jpg";
                    string DEST_FILE_NAME_RH = destinationFolder + "\\" + Utility.BetweenString(FILE_NAME, null, ".") + "R.jpg";
                    string DEST_FILE_NAME_FLIPPED = destinationFolder + "\\" + Utility.BetweenString(FILE_NAME, null, ".") + "U.jpg";

                    string DEST_FILE_NAME_1 = destinationFolder + "\\" + Utility.BetweenString(FILE_NAME, null, ".") + "B1.jpg";
                    string DEST_FILE_NAME_2 = destinationFolder + "\\" + Utility.BetweenString(FILE_NAME, null, ".") + "B2.jpg";
                    string DEST_FILE_NAME_3 = destinationFolder + "\\" + Utility.BetweenString(FILE_NAME, null, ".") + "B3.jpg";
                    string DEST_FILE_NAME_4 = destinationFolder + "\\" + Utility.BetweenString(FILE_NAME, null, ".") + "B4.jpg";

                    Console.WriteLine(String.Format("Reading {0}", file));
                    helper.LoadImage(file);
                    helper.Resize(128, 128);
                    // The copies are taken after the resize, so every variant and the saved
                    // original are 128x128.
                    ImageHelper LH = new ImageHelper(helper);
                    ImageHelper RH = new ImageHelper(helper);
                    ImageHelper UH = null;
                    LH.RotateLeft();
                    RH.RotateRight();
                    // UH copies RH, which has already been turned right, and turns it right again.
                    // Two right turns give the 180-degree "U" image.
                    UH = new ImageHelper(RH);
                    UH.RotateRight();

                    helper.Save(DEST_FILE_NAME);
                    LH.Save(DEST_FILE_NAME_LH);
                    RH.Save(DEST_FILE_NAME_RH);
                    UH.Save(DEST_FILE_NAME_FLIPPED);

                    // The blurred copies are built from the four images that were already saved,
                    // with B1 to B4 matching the original, L, R and U in that order.
                    ImageHelper helper_1 = new ImageHelper(helper);
                    ImageHelper helper_2 = new ImageHelper(LH);
                    ImageHelper helper_3 = new ImageHelper(RH);
                    ImageHelper helper_4 = new ImageHelper(UH);

                    helper_1.Blur(1);
                    helper_2.Blur(1);
                    helper_3.Blur(1);
                    helper_4.Blur(1);

                    helper_1.Save(DEST_FILE_NAME_1);
                    helper_2.Save(DEST_FILE_NAME_2);
                    helper_3.Save(DEST_FILE_NAME_3);
                    helper_4.Save(DEST_FILE_NAME_4);

                }
                catch(Exception ex)
                {
                    // An error on one file is printed and the loop goes on to the next file. Any
                    // variants saved before the error stay on disk.
                    Console.WriteLine(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Sends each validation jpg to the RNN model as loaded, without resizing or grayscale, and
        /// prints the returned string next to the file path. A new client is built for every file.
        /// </summary>
        public static void TestCNN()
        {
            ImageHelper helper = null;
            Stream stream = null;

            string path = "C:\\DeepLearningImageTests\\DeepLearningImageData\\Validation";
            string[] files = Directory.GetFiles(ImageHelper.NativePath(path), "*.jpg");
            foreach(var file in files)
            {
                //Load file
                helper = new ImageHelper();
                helper.LoadImage(file);
                stream = helper.ToStream();

                //Predict
                CNNClient client = new CNNClient(ConfigurationManager.AppSettings["cnn_host"]);
                string predictionVal = client.Predict(CNNClient.Model.RNN, stream);
                Console.WriteLine(String.Format("Result:{0} File:{1}", predictionVal, file));
            }
        }

        /// <summary>
        /// Round trip for one fixed file: the original is sent, the returned stream is loaded back
        /// into the same helper, replacing the image, and the result is saved to a fixed path.
        /// </summary>
        public static void ProcessImage()
        {
            ImageHelper helper = new ImageHelper();
            helper.LoadImage(@"C:\DeepLearningImageTests\DeepLearningImageData\RawData0\00de4729-6aa9-465e-906b-4c92bc24f7a9.jpg");
            Stream stream = helper.ToStream();

            //Predict
            CNNClient client = new CNNClient(ConfigurationManager.AppSettings["cnn_host"]);
            Stream imagestream = client.ProcessImage(stream);
            helper.LoadImage(imagestream);
            helper.Save(@"c:\2\image.jpg");
        }

        public static void CreateValidationImages(string sourcePath,string destinationPath)
        {
            string[] files = Directory.GetFiles(sourcePath, "*.jpg");
            foreach (var file in files)
            {
                Console.WriteLine("Processing " + file);
                //Load file
                ImageHelper helper = new ImageHelper();
                helper.LoadImage(file);
                // Grayscale happens before the 128x128 resize, so the service receives a small
                // gray image.
                helper.ToGrayScale();

                helper.Resize(128, 128);

                Stream stream = helper.ToStream();

                //Predict
                CNNClient client = new CNNClient(ConfigurationManager.AppSettings["cnn_host"]);
                Stream imagestream = client.ProcessImage(stream);
                // The processed image replaces the loaded one, so the saved file keeps the source
                // name but holds the service output.
                helper.LoadImage(imagestream);

                string FILE_NAME = Path.GetFileName(file);
                string DEST_FILE_NAME = destinationPath + "\\" + FILE_NAME;
                helper.Save(DEST_FILE_NAME);
            }
        }

        /// <summary>
        /// Does the same steps as CreateValidationImages, in the same order.
        /// </summary>
        public static void ProcessImages(string sourcePath, string destinationPath)
        {
            string[] files = Directory.GetFiles(sourcePath, "*.jpg");
            foreach (var file in files)
            {
                Console.WriteLine("Processing " + file);
                //Load file
                ImageHelper helper = new ImageHelper();
                helper.LoadImage(file);
                helper.ToGrayScale();
                helper.Resize(128, 128);

                Stream stream = helper.ToStream();

                //Predict
                CNNClient client = new CNNClient(ConfigurationManager.AppSettings["cnn_host"]);
                Stream imagestream = client.ProcessImage(stream);
                helper.LoadImage(imagestream);

                string FILE_NAME = Path.GetFileName(file);
                string DEST_FILE_NAME = destinationPath + "\\" + FILE_NAME;
                helper.Save(DEST_FILE_NAME);
            }
        }


        /// <summary>
        /// Runs the job that the first argument names, with the arguments that follow (folders) as its arguments.
        /// </summary>
        static void Main(string[] args)
        {
            // For example, "GenerateImageData in out" gives folders = ["in", "out"], which selects
            // the two-string overload. With no arguments, args[0] throws IndexOutOfRangeException.
            string[] folders = args.Skip(1).ToArray();
            // The type array holds one string type for each remaining argument, so overloads are
            // matched by the number of arguments. Invoke receives null because the target is
            // static. If no method matches, GetMethod returns null and the Invoke call throws.
            typeof(Program).GetMethod(args[0], folders.Select(x => typeof(string)).ToArray()).Invoke(null, folders);
        }
    }
}
