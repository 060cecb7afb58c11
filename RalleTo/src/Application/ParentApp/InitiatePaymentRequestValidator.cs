/*
 * Validates InitiatePaymentRequest with FluentValidation, accepting it only when Amount is
 * strictly positive.
 */
using System.Net.Http.Json;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using RalleTo.Application.Common;
using RalleTo.Domain;
using Microsoft.Extensions.Options;
using System.Text.Json;
using FluentValidation;

namespace RalleTo.Application.ParentApp;

public class InitiatePaymentRequestValidator : AbstractValidator<InitiatePaymentRequest> {
    public InitiatePaymentRequestValidator() {
        // Zero fails too, since GreaterThan is strict.
        RuleFor(x => x.Amount).GreaterThan(0);
    }
}
