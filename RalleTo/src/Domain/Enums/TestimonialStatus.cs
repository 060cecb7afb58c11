/*
 * Testimonial states; an unset value reads as Pending, numbered 0.
 */
namespace RalleTo.Domain.Enums;

public enum TestimonialStatus
{
    Pending = 0,
    Active = 1,
    Rejected = 2
}
