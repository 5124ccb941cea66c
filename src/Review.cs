/*
 * Defines an entity for one row of review metrics, with ReviewId marked as its key through the
 * data annotation. ImportId and PatientId are plain integers, since this class declares no
 * relationship to other types. TimeStamp and CurrentDate are held as strings, so no date parsing
 * or checking happens here.
 */
using System;


using System.ComponentModel.DataAnnotations;






namespace CALRORIX

{
    public class Review

    {

        [Key]

        public int ReviewId { get; set; } // Primary key with auto-increment

        public int ImportId { get; set; } // Foreign key

        public string TimeStamp { get; set; }

        public float Pressure { get; set; }

        /// <summary>
        /// Flow is the only float that can be null, so a missing reading stays null instead of
        /// becoming zero.
        /// </summary>
        public float? Flow { get; set; } // Nullable, as per your table schema

        public float LeakRate { get; set; }

        public float AHI { get; set; }

        public float AI { get; set; }

        public float HI { get; set; }

        public float OAI { get; set; }

        public float CAI { get; set; }

        public float RERA { get; set; }

        public float SNI { get; set; }

        public float ODI { get; set; }

        public int RespRate { get; set; }

        public int PulseRate { get; set; }

        public float HoursUsed { get; set; }

        public float MinUsed { get; set; }

        public float AverageUsed { get; set; }

        public string CurrentDate { get; set; }

        public  int PatientId { get; set; }

    }

}
