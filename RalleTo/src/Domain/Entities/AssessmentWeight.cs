/*
 * Holds one school's two decimal weights, one for class score and one for exam score.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities
{
    public class AssessmentWeight : BaseEntity
    {
        public Guid SchoolId { get; set; }              // FK → School
        public decimal ClassScore { get; set; }
        public decimal ExamScore { get; set; }
    }
}
