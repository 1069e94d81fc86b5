/*
 * Callback that carries a new evaluation score as a double.
 */
using System;
namespace VeldaRel.Views.Common.Evaluation
{
    public delegate void EvaluateChangedEventHandle(Double score);
}
