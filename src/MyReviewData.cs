/*
 * Plain data holder for a selected day count and a start and end date.
 */
using System;

namespace CALRORIX
{
    public class MyReviewData
    {
        public int selecteddays { get; set; }
        
        public DateTime startdate { get; set; }
        public DateTime enddate { get; set; }
        
    }
}
