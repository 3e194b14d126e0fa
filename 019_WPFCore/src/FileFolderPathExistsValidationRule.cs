/*
 * Validation rules that accept a text value only when it names an existing directory, an existing
 * file, or either one. The base class holds that choice, and the two subclasses fix it to
 * folder-only or file-only.
 */
using System.Globalization;
using System.IO;
using System.Windows.Controls;

namespace WELTETIX.WPFCore {
	public class FileFolderPathExistsValidationRule : ValidationRule {
		public FileFolderPathExistsValidationRule(bool isValidateFolderPath)
			: this(isValidateFolderPath, false) {
		}

		public FileFolderPathExistsValidationRule(bool isValidateFolderPath, bool isAllowShellPath) {
			IsValidateFolderPath = isValidateFolderPath;
			IsAllowShellPath = isAllowShellPath;
		}

		public bool? IsValidateFolderPath { get; set; }
		public bool IsAllowShellPath { get; set; }

		#region ValidationRule Members

		public override ValidationResult Validate(object value, CultureInfo cultureInfo) {
			// A non-string value throws on the cast. A null path fails both existence checks and
			// is reported invalid.
			var path = (string) value;
			if(IsAllowShellPath) {
				// A shell-path value is mapped through FilePathDisplayNameConverter.ConvertBack
				// before any existence check.
				path = FilePathDisplayNameConverter.ConvertBack(path);
			}
			// A null IsValidateFolderPath checks both kinds, true checks only directories, and
			// false checks only files.
			bool isValidateDir = IsValidateFolderPath.HasValue ? IsValidateFolderPath.Value : true;
			bool isValidateFile = !IsValidateFolderPath.HasValue || !IsValidateFolderPath.Value;
			if(isValidateDir && Directory.Exists(path)) {
				return new ValidationResult(true, null);
			}
			if(isValidateFile && File.Exists(path)) {
				return new ValidationResult(true, null);
			}
			return new ValidationResult(false, "File or Folder path is invalid !");
		}

		#endregion

	}

	public class FilePathExistsValidationRule : FileFolderPathExistsValidationRule  {
		public FilePathExistsValidationRule()
			: base(false) {
		}

		public FilePathExistsValidationRule(bool isAllowShellPath)
			: base(false, isAllowShellPath) {
		}
	}

	public class FolderPathExistsValidationRule : FileFolderPathExistsValidationRule {
		public FolderPathExistsValidationRule()
			: base(true) {
		}

		public FolderPathExistsValidationRule(bool isAllowShellPath)
			: base(true, isAllowShellPath) {
		}
	}
}
