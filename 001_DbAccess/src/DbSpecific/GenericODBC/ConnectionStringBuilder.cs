/*
 * Holds an ODBC connection string as separate parts: a driver, a DSN, a list of named template
 * parameters and a free-text remainder. It converts between those parts and one string. Reading
 * ConnectionString assembles the parts through OdbcConnectionStringBuilder. Assigning it parses
 * the string and sends each key back into Driver, Dsn, a matching parameter or UserParameter.
 * Parsing can only fill parameters that already exist, so SetTemplateParams or AddParam must
 * define them first. Value changes on subscribed parameters are re-raised as a ConnectionString
 * change for bound listeners.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Odbc;
using System.Linq;
using System.Collections.ObjectModel;
namespace DbAccess.DbSpecific.GenericODBC
{
    internal class ConnectionStringBuilder : IConnectionStringBuilder, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if(PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

       
        public string ConnectionString
        {
            get
            {
                var builder = new OdbcConnectionStringBuilder();

                if(!string.IsNullOrEmpty(Driver))
                {
                    builder.Driver = Driver;
                }

                if(!string.IsNullOrEmpty(Dsn))
                {
                    builder.Dsn = Dsn;
                }

                foreach(var param in this._params)
                {
                    // Null values and values whose text is empty are left out, so an unset
                    // parameter adds no empty key to the string.
                    if(param.Value != null && !string.IsNullOrEmpty(param.Value.ToString()))
                    {
                        builder[param.Name] = param.Value;
                    }
                }
                
                // The remainder is appended as raw text after the builder output, so builder text
                // A=1 and UserParameter B=2 give A=1;B=2.
                return builder + (string.IsNullOrEmpty(this.UserParameter) ? string.Empty : ";" + this.UserParameter);
            }
            set
            {
                OdbcConnectionStringBuilder builder;
                try
                {
                    builder = new OdbcConnectionStringBuilder(value);
                }
                catch
                {
                    // A string the builder cannot parse is treated as empty, which clears Driver,
                    // Dsn and UserParameter without throwing.
                    builder = new OdbcConnectionStringBuilder();
                }
                Driver = builder.Driver;
                Dsn = builder.Dsn;
                this.UserParameter = string.Empty;
                
                foreach(KeyValuePair<string,object> paramValue in (System.Collections.IEnumerable)builder) 
                {
                    // Driver and Dsn were already taken above, so they must not also land in
                    // UserParameter.
                    if(paramValue.Key == "Dsn" || paramValue.Key == "Driver")
                    {
                        continue;
                    }
                    var param = this.GetParam(paramValue.Key);
                    // A key matching a defined parameter sets that parameter's value. Parameters
                    // the string does not mention keep their previous value.
                    if(param != null)
                    {
                        param.Value = paramValue.Value;
                        continue;
                    }
                    this.UserParameter += ";" + paramValue.Key + "=" + paramValue.Value;
                }
                // Each unknown key was prefixed with a separator, so the first one is dropped:
                // ;Foo=b;Bar=c becomes Foo=b;Bar=c.
                if(this.UserParameter.Length > 0)
                {
                    this.UserParameter = this.UserParameter.Substring(1);
                }
            }
        }

        private string _userParameter;
        public string UserParameter
        {
            get
            {
                return _userParameter;
            }
            set
            {
                _userParameter = value;
                OnPropertyChanged("UserParameter");
            }
        }

        public string Driver
        {
            get;
            set;
        }

        public string Dsn
        {
            get;
            set;
        }

        private readonly ObservableCollection<IConnectionStringParam> _params = new ObservableCollection<IConnectionStringParam>();
        public IEnumerable<IConnectionStringParam> Params
        {
            get
            {
                return _params;
            }
        }

        public void AddParam(string paramName, string caption, ConnectionStringParamType type)
        {
            var param = new ConnectionStringParam
            {
                Name = paramName,
                Caption= caption,
                Type = type
            };
            // Subscribing lets edits to this parameter's Value raise a ConnectionString change.
            param.PropertyChanged += param_PropertyChanged;
            _params.Add(param);
        }

        public void SetTemplateParams(IEnumerable<IConnectionStringParam> templateParams)
        {
            // Old parameters are detached first so that replaced objects no longer raise events on
            // this builder.
            foreach(var param in _params)
            {
                param.PropertyChanged -= param_PropertyChanged;
            }
            _params.Clear();
            this.UserParameter = string.Empty;
            var ordinal = 0;
            foreach(var templateParam in templateParams)
            {
                // Only name, caption and type are copied, so the new parameters start with no
                // value. Ordinal follows the enumeration order of templateParams.
                _params.Add(new ConnectionStringParam
                             {
                                 Name = templateParam.Name,
                                 Caption = templateParam.Caption,
                                 Type = templateParam.Type,
                                 Ordinal = ordinal
                             });
                ordinal++;
            }
            // Ordinals were given in enumeration order, so sorting keeps that order. Handlers are
            // attached only during this second fill.
            var orderedParams = _params.OrderBy(param => param.Ordinal).ToList();
            _params.Clear();
            foreach(var param in orderedParams)
            {
               param.PropertyChanged +=param_PropertyChanged;
               _params.Add(param);
            }
        }

        void param_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Value edits count, because other parameter property changes do not alter the
            // string.
            if(e.PropertyName == "Value")
            {
                OnPropertyChanged("ConnectionString");
            }
        }

        public IConnectionStringParam GetParam(string paramName)
        {
            // Matching trims spaces and ignores case, so ' UID ' finds a parameter named Uid. The
            // first match wins, and null means no match.
            return _params.FirstOrDefault(param => param.Name.Trim().ToLower() == paramName.Trim().ToLower());
        }
    }
}
