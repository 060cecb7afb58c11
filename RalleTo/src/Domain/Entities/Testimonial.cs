/*
 * Stores a school's testimonial: required name, position and message, an optional school-user
 * link, and a status.
 */
using RalleTo.Domain.Enums;

namespace RalleTo.Domain.Entities;

public class Testimonial : BaseEntity
{
    public required Guid SchoolId { get; set; }
    public Guid? SchoolUserId { get; set; }
    public required string Name { get; set; }
    public required string Position { get; set; }
    public required string Message { get; set; }
    public TestimonialStatus Status { get; set; }
}
