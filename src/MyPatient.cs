/*
 * Holds the current patient id in a static field that mypat sets.
 */
namespace CALRORIX
{
    public static class MyPatient
    {
        public static int patid;

        public static void mypat(int pid)
        {
            patid= pid;
        }
    }
}
