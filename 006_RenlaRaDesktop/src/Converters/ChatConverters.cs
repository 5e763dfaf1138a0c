using Avalonia.Data.Converters;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Collection of value converters for the AI Chat view.
/// </summary>
public static class ChatConverters
{
    /// <summary>
    /// Converts bool availability to a color.
    /// </summary>
    public static readonly IValueConverter BoolToAvailabilityColorConverter = new BoolToAvailabilityColorValueConverter();
    
    /// <summary>
    /// Converts MessageRole to alignment.
    /// </summary>
    public static readonly IValueConverter MessageRoleToAlignmentConverter = new MessageRoleToAlignmentValueConverter();
    
    /// <summary>
    /// Converts MessageRole to message background.
    /// </summary>
    public static readonly IValueConverter MessageRoleToBackgroundConverter = new MessageRoleToBackgroundValueConverter();
    
    /// <summary>
    /// Converts MessageRole to message foreground.
    /// </summary>
    public static readonly IValueConverter MessageRoleToForegroundConverter = new MessageRoleToForegroundValueConverter();
    
    /// <summary>
    /// Converts MessageRole to an icon for message avatars.
    /// </summary>
    public static readonly IValueConverter MessageRoleToIconConverter = new MessageRoleToIconValueConverter()
    ;
    
    /// <summary>
    /// Checks whether a MessageRole is the assistant role.
    /// </summary>
    public static readonly IValueConverter IsAssistantRoleConverter = new IsAssistantRoleValueConverter()
    ;
    
    /// <summary>
    /// Checks whether a MessageRole is the user role.
    /// </summary>
    public static readonly IValueConverter IsUserRoleConverter = new IsUserRoleValueConverter();
}
