/*
 * Defines immutable record types for the image module: CaptionParams holds the inputs of a caption
 * request, while GeneratedImage and GeneratedVideo hold generated media with its settings and
 * timing. Values are built once through a constructor and then read through getter-only
 * properties, so no field changes after construction. CaptionParams and GeneratedImage give
 * structural equality, hashing and ordering field by field in declaration order, while hashing
 * folds the fields in reverse. Each of these operations comes in two forms: plain overloads that
 * use the F# default comparers, and overloads that pass an outside IComparer or IEqualityComparer
 * on to option, array and CaptionDetail fields.
 */
namespace Cyvivex.Image;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;

public static partial class Types {
  /// <summary>
  /// Caption request inputs: one required image path, optional video path, audio path and prompt as
  /// F# options (None is held as null), and int sampling and token settings around a CaptionDetail
  /// value.
  /// </summary>
  [CompilationMapping(SourceConstructFlags.RecordType)]
      [Serializable]
      public sealed class CaptionParams : IEquatable<CaptionParams>, System.Collections.IStructuralEquatable, IComparable<CaptionParams>, IComparable, IStructuralComparable {
        /// <summary>
        /// The only non-optional path; it leads every comparison and is matched ordinally in
        /// Equals, so "a.png" and "A.png" are different values.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string imagePath;

        /// <summary>
        /// Option-wrapped like audioPath and customPrompt, so equality, ordering and hashing go
        /// through F# generic primitives rather than string methods.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<string> videoPath;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<string> audioPath;

        /// <summary>
        /// Ordered by a sign-only test instead of subtraction (see CompareTo), so any int value
        /// orders correctly.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int frameSamples;

        /// <summary>
        /// Compared, hashed and equated through CaptionDetail's own methods, which receive the
        /// outer comparer when an overload is given one.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal CaptionDetail detail;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int maxTokens;

        /// <summary>
        /// Last field in ordering and equality, yet the first one folded into the hash.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpOption<string> customPrompt;
        /// <summary>
        /// Getter-only accessors; the Field index in each attribute is the declaration position,
        /// which is also the order CompareTo and Equals walk.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string ImagePath {
          [DebuggerNonUserCode]
          get {
            return imagePath;
          }
        }
        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public FSharpOption<string> VideoPath {
          [DebuggerNonUserCode]
          get {
            return videoPath;
          }
        }
        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public FSharpOption<string> AudioPath {
          [DebuggerNonUserCode]
          get {
            return audioPath;
          }
        }
        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public int FrameSamples {
          [DebuggerNonUserCode]
          get {
            return frameSamples;
          }
        }
        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public CaptionDetail Detail {
          [DebuggerNonUserCode]
          get {
            return detail;
          }
        }
        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public int MaxTokens {
          [DebuggerNonUserCode]
          get {
            return maxTokens;
          }
        }
        [CompilationMapping(SourceConstructFlags.Field, 6)]
        public FSharpOption<string> CustomPrompt {
          [DebuggerNonUserCode]
          get {
            return customPrompt;
          }
        }
        /// <summary>
        /// DynamicDependency keeps this type's fields and properties from being trimmed away, so
        /// reflection over them, as in the %A printing of ToString, still finds them.
        /// </summary>
        [DynamicDependency(DynamicallyAccessedMemberTypes.NonPublicProperties | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicFields, typeof(CaptionParams))]
        public CaptionParams(string imagePath, FSharpOption<string> videoPath, FSharpOption<string> audioPath, int frameSamples, CaptionDetail detail, int maxTokens, FSharpOption<string> customPrompt) {
          // Arguments are stored as given with no checks; a null imagePath is accepted, sorts
          // first ordinally and hashes as 0.
          this.imagePath = imagePath;
          this.videoPath = videoPath;
          this.audioPath = audioPath;
          this.frameSamples = frameSamples;
          this.detail = detail;
          this.maxTokens = maxTokens;
          this.customPrompt = customPrompt;
        }

        public override string ToString() {
          // "%+A" is F# structured formatting with field names, so the text lists every field by
          // name rather than just the type name.
          return PrintFormatToString(new PrintfFormat<FSharpFunc<CaptionParams, string>, Unit, string, string, CaptionParams>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Lexicographic order over the fields in declaration order: the first field that differs
        /// decides and later fields are never read. Example: two values equal in all three paths
        /// but with frameSamples 4 and 8 give num4 = 0 - 1 = -1, returned before detail is looked
        /// at.
        /// </summary>
        public int CompareTo(CaptionParams obj) {
          // A null argument sorts before any instance, so a non-null obj gives 1 further down; two
          // nulls compare as 0.
          if (this != null) {
            if (obj != null) {
              int num;
              System.Collections.IComparer genericComparer = LanguagePrimitives.GenericComparer;
              // Ordinal comparison by UTF-16 code units, so "B" (66) sorts before "a" (97); the
              // result can be larger than 1 in magnitude, so only its sign is meaningful.
              num = string.CompareOrdinal(imagePath, obj.imagePath);
              if (num < 0) {
                return num;
              }
              else if (num > 0) {
                return num;
              }
              else {
                // Under F# generic comparison None sorts before any Some, and two Some values are
                // ordered by their strings.
                int num2 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, videoPath, obj.videoPath);
                if (num2 < 0) {
                  return num2;
                }
                else if (num2 > 0) {
                  return num2;
                }
                else {
                  int num3 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, audioPath, obj.audioPath);
                  if (num3 < 0) {
                    return num3;
                  }
                  else if (num3 > 0) {
                    return num3;
                  }
                  else {
                    int num4;
                    int leftFrameSamples = frameSamples;
                    int rightFrameSamples = obj.frameSamples;
                    // Yields -1, 0 or 1 without subtracting, so extreme values cannot overflow:
                    // leftFrameSamples = int.MinValue and rightFrameSamples = 1 gives 0 - 1 = -1,
                    // whereas leftFrameSamples - rightFrameSamples would wrap to int.MaxValue and
                    // report the wrong order.
                    num4 = ((leftFrameSamples > rightFrameSamples) ? 1 : 0) - ((leftFrameSamples < rightFrameSamples) ? 1 : 0);
                    if (num4 < 0) {
                      return num4;
                    }
                    else if (num4 > 0) {
                      return num4;
                    }
                    else {
                      // genericComparer is fetched once at the top and used only here, so
                      // CaptionDetail orders itself with the default F# comparer in this overload.
                      int num7 = detail.CompareTo(obj.detail, genericComparer);
                      if (num7 < 0) {
                        return num7;
                      }
                      else if (num7 > 0) {
                        return num7;
                      }
                      else {
                        int num8;
                        int leftMaxTokens = maxTokens;
                        int rightMaxTokens = obj.maxTokens;
                        // Same overflow-free sign test as frameSamples, giving only -1, 0 or 1.
                        num8 = ((leftMaxTokens > rightMaxTokens) ? 1 : 0) - ((leftMaxTokens < rightMaxTokens) ? 1 : 0);
                        if (num8 < 0) {
                          return num8;
                        }
                        else if (num8 > 0) {
                          return num8;
                        }
                        else {
                          // customPrompt decides last; its result is returned directly, so 0 here
                          // means every field matched.
                          return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, customPrompt, obj.customPrompt);
                        }
                      }
                    }
                  }
                }
              }
            }
            else {
              return 1;
            }
          }
          else if (obj != null) {
            return -1;
          }
          else {
            return 0;
          }
        }

        /// <summary>
        /// Direct cast: an argument of another type throws InvalidCastException, while null casts
        /// to null and yields 1.
        /// </summary>
        public int CompareTo(object obj) {
          return CompareTo((CaptionParams)obj);
        }

        /// <summary>
        /// Same field order and null handling as CompareTo(CaptionParams), but the option fields
        /// and detail are compared with comp, so a structural comparer handed in by F# code reaches
        /// them; imagePath stays ordinal whatever comp is.
        /// </summary>
        public int CompareTo(object obj, System.Collections.IComparer comp) {
          CaptionParams other = (CaptionParams)obj;
          if (this != null) {
            if (other != null) {
              int num = string.CompareOrdinal(imagePath, other.imagePath);
              if (num < 0) {
                return num;
              }
              else if (num > 0) {
                return num;
              }
              else {
                int num2 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, videoPath, other.videoPath);
                if (num2 < 0) {
                  return num2;
                }
                else if (num2 > 0) {
                  return num2;
                }
                else {
                  int num3 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, audioPath, other.audioPath);
                  if (num3 < 0) {
                    return num3;
                  }
                  else if (num3 > 0) {
                    return num3;
                  }
                  else {
                    int num4;
                    int leftFrameSamples = frameSamples;
                    int rightFrameSamples = other.frameSamples;
                    num4 = ((leftFrameSamples > rightFrameSamples) ? 1 : 0) - ((leftFrameSamples < rightFrameSamples) ? 1 : 0);
                    if (num4 < 0) {
                      return num4;
                    }
                    else if (num4 > 0) {
                      return num4;
                    }
                    else {
                      int num7 = detail.CompareTo(other.detail, comp);
                      if (num7 < 0) {
                        return num7;
                      }
                      else if (num7 > 0) {
                        return num7;
                      }
                      else {
                        int num8;
                        int leftMaxTokens = maxTokens;
                        int rightMaxTokens = other.maxTokens;
                        num8 = ((leftMaxTokens > rightMaxTokens) ? 1 : 0) - ((leftMaxTokens < rightMaxTokens) ? 1 : 0);
                        if (num8 < 0) {
                          return num8;
                        }
                        else if (num8 > 0) {
                          return num8;
                        }
                        else {
                          return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, customPrompt, other.customPrompt);
                        }
                      }
                    }
                  }
                }
              }
            }
            else {
              return 1;
            }
          }
          else if (other != null) {
            return -1;
          }
          else {
            return 0;
          }
        }

        /// <summary>
        /// Folds fields from last to first, each step computing num = -1640531527 + (fieldHash +
        /// (num &lt;&lt; 6) + (num &gt;&gt; 2)), so a field's effect depends on its position. With
        /// num starting at 0, the first step gives -1640531527 + hash(customPrompt), and imagePath
        /// is mixed in last.
        /// </summary>
        public int GetHashCode(System.Collections.IEqualityComparer comp) {
          if (this != null) {
            int num = 0;
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, customPrompt) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (maxTokens + ((num << 6) + (num >> 2)));
            num = -1640531527 + (detail.GetHashCode(comp) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (frameSamples + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, audioPath) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, videoPath) + ((num << 6) + (num >> 2)));
            // imagePath skips comp and uses string.GetHashCode with null mapped to 0, which
            // matches the ordinal string.Equals both Equals overloads apply to it.
            string text = imagePath;
            int num4;
            if (text == null) {
              num4 = 0;
            }
            else {
              num4 = text.GetHashCode();
            }

            return -1640531527 + (num4 + ((num << 6) + (num >> 2)));
          }
          else {
            return 0;
          }
        }

        /// <summary>
        /// Routes to the comparer overload with the F# default equality comparer, so both hash
        /// forms share one field fold.
        /// </summary>
        public sealed override int GetHashCode() {
          return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Stops at the first unequal field in declaration order; the option fields and detail use
        /// comp, the ints use ==, and imagePath uses ordinal string.Equals.
        /// </summary>
        public bool Equals(CaptionParams obj, System.Collections.IEqualityComparer comp) {
          if (this != null) {
            if (obj != null) {
              if (string.Equals(imagePath, obj.imagePath)) {
                if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, videoPath, obj.videoPath)) {
                  if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, audioPath, obj.audioPath)) {
                    if (frameSamples == obj.frameSamples) {
                      if (detail.Equals(obj.detail, comp)) {
                        if (maxTokens == obj.maxTokens) {
                          return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, customPrompt, obj.customPrompt);
                        }

                        return false;
                      }

                      return false;
                    }

                    return false;
                  }

                  return false;
                }

                return false;
              }

              return false;
            }

            return false;
          }

          // Reached only when this is null: equal just when obj is null too.
          return obj == null;
        }

        /// <summary>
        /// Returns false for null or any object that is not a CaptionParams, rather than throwing
        /// as CompareTo(object) does.
        /// </summary>
        public bool Equals(object obj, System.Collections.IEqualityComparer comp) {
          CaptionParams captionParams = obj as CaptionParams;
          if (captionParams != null) {
            return Equals(captionParams, comp);
          }

          return false;
        }

        /// <summary>
        /// IEquatable form: option fields go through GenericEqualityERIntrinsic and detail through
        /// its Equals without a comparer; the field order and short-circuiting are the same as the
        /// comparer overload.
        /// </summary>
        public bool Equals(CaptionParams obj) {
          if (this != null) {
            if (obj != null) {
              if (string.Equals(imagePath, obj.imagePath)) {
                if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(videoPath, obj.videoPath)) {
                  if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(audioPath, obj.audioPath)) {
                    if (frameSamples == obj.frameSamples) {
                      if (detail.Equals(obj.detail)) {
                        if (maxTokens == obj.maxTokens) {
                          return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(customPrompt, obj.customPrompt);
                        }

                        return false;
                      }

                      return false;
                    }

                    return false;
                  }

                  return false;
                }

                return false;
              }

              return false;
            }

            return false;
          }

          return obj == null;
        }

        /// <summary>
        /// Same type test as the comparer overload, then the IEquatable path.
        /// </summary>
        public sealed override bool Equals(object obj) {
          CaptionParams captionParams = obj as CaptionParams;
          if (captionParams != null) {
            return Equals(captionParams);
          }

          return false;
        }
      }

  /// <summary>
  /// Generated image result: a byte array with int dimensions and step count plus long seed and
  /// elapsed-milliseconds values.
  /// </summary>
  [CompilationMapping(SourceConstructFlags.RecordType)]
      [Serializable]
      public sealed class GeneratedImage : IEquatable<GeneratedImage>, System.Collections.IStructuralEquatable, IComparable<GeneratedImage>, IComparable, IStructuralComparable {
        /// <summary>
        /// The array reference given to the constructor is stored and returned as is, so writing
        /// into the array afterwards changes this record's equality, ordering and hash, which all
        /// read its contents.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal byte[] imageData;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int width;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int height;

        /// <summary>
        /// 64-bit; GetHashCode folds it to 32 bits by XOR of its two halves.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal long seed;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int steps;

        /// <summary>
        /// Counts in equality and hashing, so two images with the same bytes and settings but
        /// different timings are unequal.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal long generationTimeMs;
        /// <summary>
        /// Getter-only accessors in declaration order 0 to 5; ImageData returns the stored array
        /// itself.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public byte[] ImageData {
          [DebuggerNonUserCode]
          get {
            return imageData;
          }
        }
        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public int Width {
          [DebuggerNonUserCode]
          get {
            return width;
          }
        }
        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public int Height {
          [DebuggerNonUserCode]
          get {
            return height;
          }
        }
        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public long Seed {
          [DebuggerNonUserCode]
          get {
            return seed;
          }
        }
        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public int Steps {
          [DebuggerNonUserCode]
          get {
            return steps;
          }
        }
        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public long GenerationTimeMs {
          [DebuggerNonUserCode]
          get {
            return generationTimeMs;
          }
        }
        [DynamicDependency(DynamicallyAccessedMemberTypes.NonPublicProperties | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicFields, typeof(GeneratedImage))]
        public GeneratedImage(byte[] imageData, int width, int height, long seed, int steps, long generationTimeMs) {
          // Each argument is stored unchanged; no value is checked against another, for example
          // width and height against the length of imageData.
          this.imageData = imageData;
          this.width = width;
          this.height = height;
          this.seed = seed;
          this.steps = steps;
          this.generationTimeMs = generationTimeMs;
        }

        public override string ToString() {
          return PrintFormatToString(new PrintfFormat<FSharpFunc<GeneratedImage, string>, Unit, string, string, GeneratedImage>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Orders first by imageData contents through F# generic comparison, then by width; a tie
        /// on both is settled by Types.GeneratedImageCompareTail, which receives both records.
        /// </summary>
        public int CompareTo(GeneratedImage obj) {
          if (this != null) {
            if (obj != null) {
              // Arrays are compared element by element under F# generic comparison, not by
              // reference, so two distinct arrays holding the same bytes tie here.
              int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, imageData, obj.imageData);
              if (num < 0) {
                return num;
              }
              else if (num > 0) {
                return num;
              }
              else {
                int num2;
                int leftWidth = width;
                int rightWidth = obj.width;
                // Sign-only comparison, e.g. widths 640 and 480 give 1 - 0 = 1 with no subtraction
                // that could overflow.
                num2 = ((leftWidth > rightWidth) ? 1 : 0) - ((leftWidth < rightWidth) ? 1 : 0);
                if (num2 < 0) {
                  return num2;
                }
                else if (num2 > 0) {
                  return num2;
                }
                else {
                  return Types.GeneratedImageCompareTail(this, obj, null);
                }
              }
            }
            else {
              return 1;
            }
          }
          else if (obj != null) {
            return -1;
          }
          else {
            return 0;
          }
        }

        /// <summary>
        /// Direct cast, so an argument of another type throws InvalidCastException and null yields
        /// 1.
        /// </summary>
        public int CompareTo(object obj) {
          return CompareTo((GeneratedImage)obj);
        }

        /// <summary>
        /// comp reaches the imageData comparison; the same sign-only width test follows, and ties
        /// go to Types.GeneratedImageCompareTailWithComparer.
        /// </summary>
        public int CompareTo(object obj, System.Collections.IComparer comp) {
          GeneratedImage other = (GeneratedImage)obj;
          if (this != null) {
            if (other != null) {
              int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, imageData, other.imageData);
              if (num < 0) {
                return num;
              }
              else if (num > 0) {
                return num;
              }
              else {
                int num2;
                int leftWidth = width;
                int rightWidth = other.width;
                num2 = ((leftWidth > rightWidth) ? 1 : 0) - ((leftWidth < rightWidth) ? 1 : 0);
                if (num2 < 0) {
                  return num2;
                }
                else if (num2 > 0) {
                  return num2;
                }
                else {
                  return Types.GeneratedImageCompareTailWithComparer(this, other, null);
                }
              }
            }
            else {
              return 1;
            }
          }
          else if (other != null) {
            return -1;
          }
          else {
            return 0;
          }
        }

        /// <summary>
        /// Reverse-order fold like CaptionParams: generationTimeMs enters first and imageData last,
        /// each step being num = -1640531527 + (h + (num &lt;&lt; 6) + (num &gt;&gt; 2)).
        /// </summary>
        public int GetHashCode(System.Collections.IEqualityComparer comp) {
          if (this != null) {
            int num = 0;
            long num3 = generationTimeMs;
            // Folds a long to an int by XOR of its low and high halves; >> on a long keeps the
            // sign, so -1 gives -1 ^ -1 = 0, and 4294967297 (high 1, low 1) also gives 0.
            num = -1640531527 + (((int)num3 ^ (int)(num3 >> 32)) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (steps + ((num << 6) + (num >> 2)));
            num3 = seed;
            num = -1640531527 + (((int)num3 ^ (int)(num3 >> 32)) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (height + ((num << 6) + (num >> 2)));
            num = -1640531527 + (width + ((num << 6) + (num >> 2)));
            // imageData is hashed through comp with F# generic hashing, so the result follows the
            // array contents rather than its reference.
            return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, imageData) + ((num << 6) + (num >> 2)));
          }
          else {
            return 0;
          }
        }

        public sealed override int GetHashCode() {
          return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Checks imageData first, then width, height, seed, steps and generationTimeMs with ==;
        /// comp applies only to imageData.
        /// </summary>
        public bool Equals(GeneratedImage obj, System.Collections.IEqualityComparer comp) {
          if (this != null) {
            if (obj != null) {
              if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, imageData, obj.imageData)) {
                if (width == obj.width) {
                  if (height == obj.height) {
                    if (seed == obj.seed) {
                      if (steps == obj.steps) {
                        return generationTimeMs == obj.generationTimeMs;
                      }
                      return false;
                    }
                    return false;
                  }
                  return false;
                }
                return false;
              }
              return false;
            }
            return false;
          }
          // Reached only when this is null: equal just when obj is also null.
          return obj == null;
        }

        /// <summary>
        /// Null or an object of another type gives false rather than an exception.
        /// </summary>
        public bool Equals(object obj, System.Collections.IEqualityComparer comp) {
          GeneratedImage generatedImage = obj as GeneratedImage;
          if (generatedImage != null) {
            return Equals(generatedImage, comp);
          }

          return false;
        }

        /// <summary>
        /// IEquatable form compares imageData with GenericEqualityERIntrinsic, which is structural
        /// for arrays, then the same scalar chain as the comparer overload.
        /// </summary>
        public bool Equals(GeneratedImage obj) {
          if (this != null) {
            if (obj != null) {
              if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(imageData, obj.imageData)) {
                if (width == obj.width) {
                  if (height == obj.height) {
                    if (seed == obj.seed) {
                      if (steps == obj.steps) {
                        return generationTimeMs == obj.generationTimeMs;
                      }
                      return false;
                    }
                    return false;
                  }
                  return false;
                }
                return false;
              }
              return false;
            }
            return false;
          }
          return obj == null;
        }

        /// <summary>
        /// Type test with as, then the IEquatable path; any non-GeneratedImage argument gives
        /// false.
        /// </summary>
        public sealed override bool Equals(object obj) {
          GeneratedImage generatedImage = obj as GeneratedImage;
          if (generatedImage != null) {
            return Equals(generatedImage);
          }

          return false;
        }
      }

  [CompilationMapping(SourceConstructFlags.RecordType)]
      [Serializable]
      public sealed partial class GeneratedVideo : IEquatable<GeneratedVideo>, System.Collections.IStructuralEquatable, IComparable<GeneratedVideo>, IComparable, IStructuralComparable {
        /// <summary>
        /// An immutable F# list of byte arrays: the list itself cannot change, but each array can
        /// still be written through its reference.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal FSharpList<byte[]> frames;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int width;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int height;

        /// <summary>
        /// Stored as its own field, so reading it does not walk the frames list, whose Length takes
        /// time proportional to the number of frames.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int frameCount;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int fps;

        /// <summary>
        /// 64-bit like GeneratedImage.seed; seed, steps and generationTimeMs follow the same layout
        /// as in GeneratedImage.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal long seed;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int steps;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal long generationTimeMs;
        /// <summary>
        /// Getter-only accessors in declaration order 0 to 7; Frames returns the stored list
        /// itself, and its arrays are shared with the caller.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public FSharpList<byte[]> Frames {
          [DebuggerNonUserCode]
          get {
            return frames;
          }
        }
        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public int Width {
          [DebuggerNonUserCode]
          get {
            return width;
          }
        }
        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public int Height {
          [DebuggerNonUserCode]
          get {
            return height;
          }
        }
        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public int FrameCount {
          [DebuggerNonUserCode]
          get {
            return frameCount;
          }
        }
        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public int Fps {
          [DebuggerNonUserCode]
          get {
            return fps;
          }
        }
        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public long Seed {
          [DebuggerNonUserCode]
          get {
            return seed;
          }
        }
        [CompilationMapping(SourceConstructFlags.Field, 6)]
        public int Steps {
          [DebuggerNonUserCode]
          get {
            return steps;
          }
        }
        [CompilationMapping(SourceConstructFlags.Field, 7)]
        public long GenerationTimeMs {
          [DebuggerNonUserCode]
          get {
            return generationTimeMs;
          }
        }
      }
}
