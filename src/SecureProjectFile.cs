/*
 * Holds admin-guarded lists of hidden task and resource column names on top of SecureFile. The
 * setters change a list only when ValidateAdminPassword accepts the password, and they return
 * whether they did. The getters hand out copies.
 */
using System;
using System.Collections.Generic;

namespace ObraRo
{
    [Serializable()]
    public class SecureProjectFile : SecureFile
    {
        protected List<String> HiddenTaskColumns = new List<String>();
        protected List<String> HiddenResourceColumns = new List<String>();

        public bool SetHiddenTaskColumns(String adminPassword, List<String> columns)
        {
            if (ValidateAdminPassword(adminPassword))
            {
                // Copies the input so that later edits to the caller's list do not change the
                // stored one; a null list throws.
                HiddenTaskColumns = new List<string>(columns);
                return true;
            }
            return false;
        }

        public bool SetHiddenResourceColumns(String adminPassword, List<String> columns)
        {
            if (ValidateAdminPassword(adminPassword))
            {
                HiddenResourceColumns = new List<string>(columns);
                return true;
            }
            return false;
        }

        public List<String> GetHiddenTaskColumns()
        {
            return new List<string>(HiddenTaskColumns);
        }

        public List<String> GetHiddenResourceColumns()
        {
            return new List<string>(HiddenResourceColumns);
        }
    }
}
