/*
 * Declares class-level attributes that name a feedback class and channel a page needs loaded.
 * GetFeedbackChannelSet reads them by reflection: one PrimaryFeedbackChannelAttribute and one
 * FallbackFeedbackChannelAttribute become the handle set's first two entries, and the others are
 * added as extra channels. Starting and target levels are optional but must be set as a pair,
 * which the Has flags let the reader check. Equality depends only on class name and channel
 * number.
 */
using System;
using TeldeTix.Activation;

[AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
public class FeedbackChannelAttribute : Attribute {
  public readonly string ClassName;
  public readonly int ChannelNumber;

  public FeedbackChannelAttribute(string className, int channelNumber) {
    // A null name becomes empty, so Equals and GetHashCode never dereference null.
    ClassName = className ?? string.Empty;
    ChannelNumber = channelNumber;

    // By default a channel must be loaded and is required; named arguments where the attribute is
    // applied can change both.
    NeedsLoading = true;
    Optional = false;
  }

  /// <summary>
  /// Names channel 0 of the class.
  /// </summary>
  public FeedbackChannelAttribute(string className)
    : this(className, 0) {
  }

  public bool NeedsLoading { get; set; }
  public bool Optional { get; set; }


  private float startingLevel;
  private bool hasStartingLevel; // startingLevel can be really 0.0f.  This tells us if it was ever explicitly set.
  public bool HasStartingLevel { get { return hasStartingLevel; } }
  public float StartingLevel {
    get { return startingLevel; }
    set {
      hasStartingLevel = true;
      startingLevel = value;
    }
  }


  private float targetLevel;
  private bool hasTargetLevel; // targetLevel can be really 0.0f.  This tells us if it was ever explicitly set.
  public bool HasTargetLevel { get { return hasTargetLevel; } }
  public float TargetLevel {
    get { return targetLevel; }
    set {
      hasTargetLevel = true;
      targetLevel = value;
    }
  }


  public override bool Equals(object obj) {
    if (obj == null) { return false; }
    if (ReferenceEquals(this, obj)) { return true; }
    // The as cast yields null for any other type, which the typed overload turns into false.
    return Equals(obj as FeedbackChannelAttribute);
  }

  public bool Equals(FeedbackChannelAttribute other) {
    if (other == null) { return false; }
    if (ReferenceEquals(this, other)) { return true; }
    // Levels and their flags are ignored, so two attributes for the same channel with different
    // levels compare equal.
    return
      ClassName.Equals(other.ClassName) &&
      ChannelNumber == other.ChannelNumber;
  }

  public override int GetHashCode() {
    var HashCode = ClassName.GetHashCode();
    // XOR with the channel number; e.g. channels 0 and 1 of one class give hashes that differ only
    // in the lowest bit.
    HashCode = HashCode ^ ChannelNumber;
    return HashCode;
  }

  public static bool operator ==(FeedbackChannelAttribute a, FeedbackChannelAttribute b) {
    // ReferenceEquals rather than == avoids recursing into this operator; two nulls compare equal.
    if (ReferenceEquals(a, b)) { return true; }
    if (ReferenceEquals(a, null)) { return false; }
    return a.Equals(b);
  }
  public static bool operator !=(FeedbackChannelAttribute a, FeedbackChannelAttribute b) {
    if (ReferenceEquals(a, b)) { return false; }
    if (ReferenceEquals(a, null)) { return true; }
    return !a.Equals(b);
  }

}

/// <summary>
/// AllowMultiple = false permits one per class; GetFeedbackChannelSet uses it as the first channel
/// of the handle set.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
public class PrimaryFeedbackChannelAttribute : FeedbackChannelAttribute {

  public PrimaryFeedbackChannelAttribute(string className, int channelNumber)
    : base(className, channelNumber) {
  }

  public PrimaryFeedbackChannelAttribute(string className)
    : base(className) {
  }

  public bool Optional {
    get { return false; }
  }

  public bool NeedsLoading {
    get { return true; }
  }
}

/// <summary>
/// Becomes the second channel of the set, and GetFeedbackChannelSet accepts it only together with a
/// primary attribute.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
public class FallbackFeedbackChannelAttribute : FeedbackChannelAttribute {

  public FallbackFeedbackChannelAttribute(string className, int channelNumber)
    : base(className, channelNumber) {
  }

  public FallbackFeedbackChannelAttribute(string className)
    : base(className) {
  }

  public bool Optional {
    get { return false; }
  }

  public bool NeedsLoading {
    get { return true; }
  }
}
