namespace Valnevik.Core.Modeling.Commands;

/// <summary>
/// Extension methods for applying commands to models.
/// </summary>
public static class ValnevikModelCommandExtensions
{
    /// <summary>
    /// Applies a command to a model, returning a new model.
    /// </summary>
    /// <param name="model">The model to modify.</param>
    /// <param name="command">The command to apply.</param>
    /// <returns>A new model with the command applied.</returns>
    /// <exception cref="InvalidOperationException">If the command cannot be applied.</exception>
    public static ValnevikModel Apply(this ValnevikModel model, ICommand command)
    {
        // This check runs first so the exception message names the command through its
        // description.
        if (!command.CanApply(model))
        {
            throw new InvalidOperationException($"Command '{command.Description}' cannot be applied to the current model.");
        }

        return command.Apply(model);
    }

    /// <summary>
    /// Tries to apply a command to a model.
    /// </summary>
    /// <param name="model">The model to modify.</param>
    /// <param name="command">The command to apply.</param>
    /// <returns>A new model with the command applied, or null if the command cannot be applied.</returns>
    public static ValnevikModel? TryApply(this ValnevikModel model, ICommand command)
    {
        if (!command.CanApply(model))
        {
            return null;
        }

        // Any exception from Apply is turned into null, just like a failed CanApply. Callers
        // cannot tell a rejected command from one that threw.
        try
        {
            return command.Apply(model);
        }
        catch
        {
            return null;
        }
    }
}
