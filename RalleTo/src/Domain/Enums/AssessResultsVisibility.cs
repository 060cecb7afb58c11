/*
 * Nothing is value 0 and the default; ScoreOnly is 1 and ScoreAndAnswers is 2.
 */
namespace RalleTo.Domain.Enums;

public enum AssessResultsVisibility { Nothing, ScoreOnly, ScoreAndAnswers }
