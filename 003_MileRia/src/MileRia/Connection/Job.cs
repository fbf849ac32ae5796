/*
 * Holds a print job's data: file name, path, origin, date and size, filament length and volume,
 * and estimated print time.
 */
namespace MileRia.Connection
{
    public class Job
    {
        public File file;
        public Filament filament;
        public float? estimatedPrintTime;
        public class File
        {
            public string name;
            public string path;
            public string origin;
            public float? date;

            public float? size;
        }

        public class Filament
        {
            public float? length;
            public float? volume;
        }

    }
}
