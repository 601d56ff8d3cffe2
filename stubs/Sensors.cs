// Stand-in for the phone's G-sensor library. A desktop has no accelerometer, so the mouse pointer
// plays the sensor: its screen position is the X and Y of the vector and Z stays 0. Moving the
// pointer fast back and forth shakes the phone.
using System.Drawing;
using System.Windows.Forms;

namespace Sensors
{
    /// <summary>
    /// One reading of the sensor.
    /// </summary>
    public struct GVector
    {
        public double X;
        public double Y;
        public double Z;
    }

    public interface IGSensor
    {
        GVector GetGVector();
        void Dispose();
    }

    public static class GSensorFactory
    {
        public static IGSensor CreateGSensor()
        {
            return new PointerGSensor();
        }
    }

    /// <summary>
    /// Reads the pointer's screen position as the sensor vector.
    /// </summary>
    class PointerGSensor : IGSensor
    {
        public GVector GetGVector()
        {
            Point pointer = Cursor.Position;
            GVector vector = new GVector();
            vector.X = pointer.X;
            vector.Y = pointer.Y;
            return vector;
        }

        public void Dispose()
        {
        }
    }
}
