/*
 * Describes one row of measurements keyed by an integer Id marked [Key]; most values are floats,
 * while Timestamp and Humidity are kept as text.
 */
using System.ComponentModel.DataAnnotations;

namespace CALRORIX
{
        public class Samplecsvschema
        {
            [Key]
            public int Id { get; set; }

            public float Pressure { get; set; }

            public float Flow { get; set; }

            public string Timestamp { get; set; }
            public float LeakRate { get; set; }

            public float AI { get; set; }

            public float AHI { get; set; }

            public float HI { get; set; }

            public float OAI { get; set; }

            public float CAI { get; set; }
            public float RERA { get; set; }

            public float SNI { get; set; }

            public float ODI { get; set; }

            public float SPO { get; set; }
            /// <summary>
            /// Humidity is a string here, while the STR record holds it as a float, so the two
            /// shapes do not share a column type.
            /// </summary>
            public string Humidity { get; set; }

            public float PulseRate { get; set; }

            public float HoursUsedperDay { get; set; }

            public float MinUsedperDay { get; set; }

            public float AvgUsedperDay { get; set; }



        }
}
