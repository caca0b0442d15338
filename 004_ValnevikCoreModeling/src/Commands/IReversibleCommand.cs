namespace Valnevik.Core.Modeling.Commands;

/// <summary>
/// A command that can build the command undoing it.
/// </summary>
public interface IReversibleCommand
{
    ValnevikCommand GetInverse();
}
