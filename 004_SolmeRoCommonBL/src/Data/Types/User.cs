using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace SolmeRo.CommonBL.Data.Types
{
    /// <summary>
    /// Represents a user in the provided app.
    /// </summary>
    public class User : Base
    {
        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        public string UserName { get; set; }
        
        /// <summary>
        /// Gets or sets the last name.
        /// </summary>
        [global::SqlSugar.SugarColumn(IsNullable = true)]
        public string LastName { get; set; }
        
        [global::SqlSugar.SugarColumn(IsNullable = true)]
        public string FirstName { get; set; }
        
        /// <summary>
        /// Gets or sets the department.
        /// </summary>
        [global::SqlSugar.SugarColumn(IsNullable = true)]
        public string Department { get; set; }

        /// <summary>
        /// Derived from Department and never stored. "Sales, IT;QA" gives [Sales, IT, QA]. '-' and
        /// '.' also split, so "R-D" gives [R, D]. A whitespace-only segment survives the split and
        /// is trimmed to an empty entry. Each read builds a new list, so editing it does not change
        /// Department.
        /// </summary>
        [global::SqlSugar.SugarColumn(IsIgnore = true)]
        public List<string> Departments
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Department))
                {
                    return new List<string>();
                }

                char[] delimiters = new char[] {',', ';', '-', '.'};
                var namesSplit = Department.Split(delimiters, StringSplitOptions.RemoveEmptyEntries).ToList();
                return namesSplit.Select(s => s.Trim()).ToList();
            }
        }
        
        /// <summary>
        /// Gets or sets the abbreviation.
        /// </summary>
        [global::SqlSugar.SugarColumn(IsNullable = true)]
        public string Abbreviation { get; set; }
        
        /// <summary>
        /// Comma seperated list of Abbreviations (userdata) of substitutes. 
        /// </summary>
        [global::SqlSugar.SugarColumn(IsNullable = true)]
        public string Substitutes { get; set; }
        
        /// <summary>
        /// Gets or sets the E-Mail Address.
        /// </summary>
        [global::SqlSugar.SugarColumn(IsNullable = true)]
        public string Email { get; set; }

        /// <summary>
        /// Gets or sets the password hash.
        /// </summary>
        [global::SqlSugar.SugarColumn(IsNullable = true)]
        public string PasswordHash { get; set; }

        /// <summary>
        /// Gets or sets the password salt.
        /// </summary>
        [global::SqlSugar.SugarColumn(IsNullable = true)]
        public string PasswordSalt { get; set; }

        /// <summary>
        /// Gets or sets whether the user is allowed to log in.
        /// </summary>
        [global::SqlSugar.SugarColumn(IsNullable = true)]
        public bool Active { get; set; }

        [global::SqlSugar.SugarColumn(IsNullable = true)]
        public bool ForceNewPassword { get; set; }
        
        /// <summary>
        /// Gets or sets whether the user is administrator.
        /// </summary>
        [global::SqlSugar.SugarColumn(IsNullable = true)]
        public bool IsAdmin { get; set; }

        [global::SqlSugar.SugarColumn(IsNullable = true)]
        public string UserRoles { get; set; }

        /// <summary>
        /// Computed and never stored. LastName "A" with FirstName "B" gives "A, B". Either name
        /// alone appears without a comma. With both empty, a fixed placeholder text is returned,
        /// never an empty string.
        /// </summary>
        [global::SqlSugar.SugarColumn(IsIgnore = true)]
        public string FullName
        {
            get
            {
                string _fullName = string.Empty;
                if (!string.IsNullOrEmpty(LastName))
                {
                    _fullName += LastName;
                    if (!string.IsNullOrEmpty(FirstName))
                    {
                        _fullName += ", ";
                    }
                }

                if (!string.IsNullOrEmpty(FirstName))
                {
                    _fullName += FirstName;
                }

                if (string.IsNullOrEmpty(_fullName))
                {
                    _fullName = "Kein Name angegeben";
                }

                return _fullName;
            }
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // Produces "(name) : A, B". FirstName is always prefixed with ", ", so with no last
            // name the result is "(name), B".
            string infoString = "(" + this.UserName + ")";
            if (!string.IsNullOrEmpty(LastName))
            {
                infoString += " : " + this.LastName;
            }

            if (!string.IsNullOrEmpty(FirstName))
            {
                infoString += ", " + FirstName;
            }
            return infoString;
        }
    }
}
