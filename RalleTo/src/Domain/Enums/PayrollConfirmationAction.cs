/*
 * Seven confirmation actions; DisburseLine is value 0 and the default.
 */
namespace RalleTo.Domain.Enums;

public enum PayrollConfirmationAction
{
    DisburseLine,
    DisburseRun,
    ToggleAutoDisburse,
    SendMomo,
    SendToBank,
    TransferToDisbursement,
    ChangeAdminContact,
}
