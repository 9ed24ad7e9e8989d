// Stand-in for the controller board's angle measurer (a device): one board, whose angle
// SetAngle sets, calling every measurer's callback; while Present is false, Connect throws as it
// does where the board is absent.
namespace Tobii.EyeX.Components.Maverick
{
    using System.Collections.Generic;
    using System.IO;

    public class AngleMeasurer
    {
        public delegate void AngleUpdatedCallback(double angleInDegrees);

        private static readonly List<AngleMeasurer> Measurers = new List<AngleMeasurer>();

        private static double _angleInDegrees;

        private readonly AngleUpdatedCallback _callback;

        public AngleMeasurer(AngleUpdatedCallback callback)
        {
            _callback = callback;
            Measurers.Add(this);
        }

        public static bool Present { get; set; } = true;

        public static void SetAngle(double angleInDegrees)
        {
            _angleInDegrees = angleInDegrees;
            foreach (var measurer in Measurers)
            {
                measurer._callback(angleInDegrees);
            }
        }

        public bool Connect()
        {
            if (!Present)
            {
                throw new IOException("No angle measurer board found");
            }
            return true;
        }

        public double GetAngleInDegrees()
        {
            return _angleInDegrees;
        }
    }
}
