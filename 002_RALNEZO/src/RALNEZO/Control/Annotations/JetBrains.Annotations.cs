using System;//

// ReSharper disable once CheckNamespace
namespace RALNEZO.Control.Annotations
{
/// <summary>
/// Specify the details of implicitly used symbol.
/// </summary>
[Flags]
public enum ImplicitUseKindFlags
{
  /// <summary>
  /// Default combines 1, 2 and 4, which gives 7.
  /// </summary>
  Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
  /// <summary>Only entity marked with attribute considered used.</summary>
  Access = 1,
  /// <summary>
  /// Indicates implicit assignment to a member.
  /// </summary>
  Assign = 2,
  /// <summary>
  /// Indicates implicit instantiation of a type with fixed constructor signature.
  /// That means any unused constructor parameters won't be reported as such.
  /// </summary>
  InstantiatedWithFixedConstructorSignature = 4,
  /// <summary>
  /// Indicates implicit instantiation of a type.
  /// </summary>
  InstantiatedNoFixedConstructorSignature = 8,
}

/// <summary>
/// Specify what is considered to be used implicitly.
/// </summary>
[Flags]
public enum ImplicitUseTargetFlags
{
  /// <summary>
  /// Default equals Itself (1). WithMembers is 1 | 2 = 3.
  /// </summary>
  Default = Itself,
  Itself = 1,
  /// <summary>Members of entity marked with attribute are considered used.</summary>
  Members = 2,
  /// <summary> Entity marked with attribute and all its members considered used.</summary>
  WithMembers = Itself | Members
}

/// <summary>
/// Indicated action that must performed on passed value.
/// </summary>
[Flags]
public enum CollectionAccessType
{
  /// <summary>
  /// Members are single bits so that they can be combined. None (0) means no access.
  /// </summary>
  None = 0,
  /// <summary>Collection is only read from.</summary>
  Read = 1,
  /// <summary>
  /// Collection is modified with contents being read - like Dictionary.
  /// </summary>
  ModifyExistingContent = 2,
  /// <summary>
  /// Collection is updated with existing contents.
  /// </summary>
  UpdatedContent = ModifyExistingContent | 4,
}

/// <summary>
/// Performs check for passed value.
/// </summary>
public enum AssertionConditionType
{
  /// <summary>
  /// The numeric values are fixed so that stored or compared conditions keep their meaning.
  /// </summary>
  IS_TRUE = 0,
  IS_FALSE = 1,

  IS_NULL = 2,
  IS_NOT_NULL = 3
}
}
