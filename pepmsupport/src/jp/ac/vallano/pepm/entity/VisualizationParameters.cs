/*
 * Holds the date range and owner for a visualization, plus a free-form table of string parameters
 * keyed by name. SetParameter adds or overwrites a value, GetParameter reads it back, and
 * GetParameterKeys exposes the names.
 */
using System;
using System.Collections;

namespace jp.ac.vallano.pepm.entity
{
    /// <summary>
    /// Holds Visualization parameters. 
    /// The basic attributes are start date, end date and owner.
    /// </summary>
    public class VisualizationParameters
    {
        public const string START_DATE_NAME = "StartDate";
        public const string END_DATE_NAME = "EndDate";

        private DateTime _startDate;
        private DateTime _endDate;
        private string _owner;

        private Hashtable _paramHashtable = new Hashtable();

        public VisualizationParameters()
        {
        }

        public DateTime StartDate
        {
            get { return _startDate; }
            set { _startDate = value; }
        }

        public DateTime EndDate
        {
            get { return _endDate; }
            set { _endDate = value; }
        }
        public string Owner
        {
            get { return _owner; }
            set { _owner = value; }
        }

        public void SetParameter(string key, string value)
        {
            // Hashtable.Add throws on a duplicate key, so an existing key is overwritten through
            // the indexer instead. A null key throws ArgumentNullException.
            if (!_paramHashtable.ContainsKey(key))
            {
                _paramHashtable.Add(key, value);
            }
            else
            {
                _paramHashtable[key] = value ;
            }
        }

        public string GetParameter(string key)
        {
            // Returns null for an unknown key, which cannot be told apart from a stored null.
            if (_paramHashtable.ContainsKey(key))
                return (string)_paramHashtable[key];
            else
                return null;
        }

        public ICollection GetParameterKeys()
        {
            return _paramHashtable.Keys;
        }
    }

}
