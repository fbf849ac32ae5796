using S3GLib.GCode;
using Xunit;

namespace S3GLib.Tests
{
    public class GCodeCommandTests
    {
    }
}
