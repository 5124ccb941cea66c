/*
 * Entity holding one machine configuration with MCId as its primary key; the mode is text and
 * every other setting is a whole number.
 */
using System.ComponentModel.DataAnnotations;

namespace CALRORIX
{
    public class MachineConfig
    {
        [Key]
        public int MCId { get; set; }

        public string MCMode { get; set; }

        public int MCPressure { get; set; }

        public int MCHumidity { get; set; }

        public int MCStartPressure { get; set; }

        public int MCIPR { get; set; }

        public int MCRampTime { get; set; }

        public int MCTubeDiameter {  get; set; }
    }
}
