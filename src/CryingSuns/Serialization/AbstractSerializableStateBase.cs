/*
 * Reads typed values out of LitJson trees for loading and migrating saves, and records each
 * failure instead of throwing it. Each getter catches lookup or conversion exceptions, passes them
 * to LogError and returns a caller-supplied default, so one bad field does not stop a whole load.
 * LogError sets Condition to Failed and stores an entry tagged with the chain of serialization
 * methods that led to it. FinalizeCondition later turns an untouched Empty state into Complete.
 * Subclasses call Reset first, read through the getters and then finalize; the host then reads
 * HasErrors, ErrorStr or FlushErrors.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using LitJson;
using UnityEngine;

namespace CryingSuns.Serialization
{
    public abstract class AbstractSerializableStateBase
    {
        /// <summary>
        /// Collects entries from LogError until Reset or FlushErrors clears it. It is public, so
        /// callers can inspect the entries directly.
        /// </summary>
        public readonly List<SerializationErrorEntry> loggedErrors = new List<SerializationErrorEntry>();

        /// <summary>
        /// Only Reset, FinalizeCondition and LogError change this. Failed is sticky:
        /// FinalizeCondition leaves it alone, and only Reset returns the state to Empty.
        /// </summary>
        public SerializableStateCondition Condition { get; private set; }

        /// <summary>
        /// Tracks the list, not Condition, so after FlushErrors this is false even though Condition
        /// can still be Failed.
        /// </summary>
        public bool HasErrors => loggedErrors.Count > 0;

        /// <summary>
        /// Clears the logged errors and sets the condition back to Empty.
        /// </summary>
        public void Reset()
        {
            loggedErrors.Clear();
            Condition = SerializableStateCondition.Empty;
        }

        /// <summary>
        /// Call FinalizeCondition at the end of you loading method. It will be set to Complete if it wasn't marked Failed before.
        /// </summary>
        protected void FinalizeCondition()
        {
            // Only an Empty state moves to Complete and a Failed state stays Failed, so call this
            // after every read that may log.
            if (Condition == SerializableStateCondition.Empty)
                Condition = SerializableStateCondition.Complete;
        }

        public string ErrorStr()
        {
            // With no errors this returns an empty string; otherwise it returns one entry per
            // line, each ending in a newline.
            string resultString = "";
            foreach (SerializationErrorEntry entry in loggedErrors)
            {
                resultString += entry.ToString() + "\n";
            }

            return resultString;
        }

        protected void LogError(string _erroneousPart, Exception _exception,
            SerializationErrorType _type = SerializationErrorType.UnknownErrorType)
        {
            // Set first, so any logged error, whatever its type, marks the whole state Failed.
            Condition = SerializableStateCondition.Failed;
            string source = String.Empty;
            StackTrace st = new StackTrace(1, true); // Ignore count +1 of LogError
            // Walks outward from the caller and prepends each method name while that method's
            // reflected type derives from this base; it stops at the first frame outside. Example:
            // Promote calls InitSpecialOfficers, which calls EnsureGetJsonData, which logs the key
            // unlocksData. The frames give "Promote/InitSpecialOfficers/EnsureGetJsonData/", and
            // the key is appended after the loop.
            for (int i = 0; i < st.FrameCount; i++)
            {
                System.Reflection.MethodBase mBase = st.GetFrame(i).GetMethod();
                Type type = st.GetFrame(i).GetMethod().ReflectedType;

                // Don't list other methods unless they are from the serialization suite (or child objects)
                // so we when we load StateManagers objects individually we don't get redundant layers.
                if (!typeof(AbstractSerializableStateBase).IsAssignableFrom(type))
                    break;

                source = mBase.Name + "/" + source;
            }

            source += _erroneousPart;

            loggedErrors.Add(new SerializationErrorEntry()
                {message = source, exception = _exception, errorType = _type});
            // The Unity console gets only the erroneous part, not the method path; the full path
            // is kept only in the stored entry.
            UnityEngine.Debug.LogError("Save error: " + _erroneousPart);
            if (_exception != null)
                UnityEngine.Debug.LogException(_exception);
        }

        /// <summary>
        /// Writes each entry's path, then the exception message when there is one, then a blank
        /// separator line, and finally empties the list. Condition is not touched, so a Failed
        /// state stays Failed after flushing.
        /// </summary>
        public void FlushErrors(StreamWriter _writer)
        {
            if (loggedErrors.Count > 0)
            {
                foreach (SerializationErrorEntry error in loggedErrors)
                {
                    _writer.WriteLine(error.message);
                    if (error.exception != null)
                        _writer.WriteLine(error.exception.Message);
                    _writer.WriteLine();
                }

                loggedErrors.Clear();
            }
        }

        #region Get/EnsureGet

        // Get(JsonData or model, string|int)
        protected bool GetBool(JsonData _object, string _key, bool _defaultValue = false)
        {
            try
            {
                // A missing key returns _defaultValue without logging anything. A present value
                // whose cast throws is logged under the key, and the default is returned.
                JsonData property = GetJsonData(_object, _key);
                return property != null ? (bool) property : _defaultValue;
            }
            catch (Exception ex)
            {
                LogError(_key, ex);
            }

            return _defaultValue;
        }

        protected int GetInt(JsonData _object, string _key, int _defaultValue = 0)
        {
            try
            {
                JsonData property = GetJsonData(_object, _key);
                return property != null ? (int) property : _defaultValue;
            }
            catch (Exception ex)
            {
                LogError(_key, ex);
            }

            return _defaultValue;
        }

        protected float GetFloat(JsonData _object, string _key, float _defaultValue = 0.0f)
        {
            try
            {
                JsonData property = GetJsonData(_object, _key);
                // The conditional is typed double, so a missing key gives the float default
                // widened to double and narrowed back. If the cast to double fails, the failure is
                // logged and the default is returned.
                return Convert.ToSingle(property != null ? (double) property : _defaultValue);
            }
            catch (Exception ex)
            {
                LogError(_key, ex);
            }

            return _defaultValue;
        }

        protected string GetString(JsonData _object, string _key, string _defaultValue = null)
        {
            try
            {
                JsonData property = GetJsonData(_object, _key);
                return property != null ? (string) property : _defaultValue;
            }
            catch (Exception ex)
            {
                LogError(_key, ex);
            }

            return _defaultValue;
        }

        /// <summary>
        /// Returns the child node for _key, or null when the key is absent. Any exception from the
        /// lookup, such as one caused by a null _object, is logged under the key, and null is
        /// returned.
        /// </summary>
        protected JsonData GetJsonData(JsonData _object, string _key)
        {
            try
            {
                if (_object.ContainsKey(_key))
                    return _object[_key];
            }
            catch (Exception ex)
            {
                LogError(_key, ex);
            }

            return null;
        }

        // EnsuredGet(JsonData or model, string|int)
        protected bool EnsureGetBool(JsonData _object, string _key, bool _defaultValue = false)
        {
            // Differs from GetBool only in logging a missing key as an error. The ContainsKey
            // check here sits outside any try, so _object must be non-null.
            bool value = _defaultValue;

            if (_object.ContainsKey(_key))
                value = GetBool(_object, _key, _defaultValue);
            else
            {
                LogError(_key, new Exception("EnsureGet of " + _key + " returned null."));
            }

            return value;
        }

        protected int EnsureGetInt(JsonData _object, string _key, int _defaultValue = 0)
        {
            int value = _defaultValue;

            if (_object.ContainsKey(_key))
                value = GetInt(_object, _key, _defaultValue);
            else
            {
                LogError(_key, new Exception("EnsureGet of " + _key + " returned null."));
            }

            return value;
        }

        protected float EnsureGetFloat(JsonData _object, string _key, float _defaultValue = 0.0f)
        {
            float value = _defaultValue;

            if (_object.ContainsKey(_key))
                value = GetFloat(_object, _key, _defaultValue);
            else
            {
                LogError(_key, new Exception("EnsureGet of " + _key + " returned null."));
            }

            return value;
        }

        protected string EnsureGetString(JsonData _object, string _key, string _defaultValue = null)
        {
            string value = _defaultValue;

            if (_object.ContainsKey(_key))
                value = GetString(_object, _key, _defaultValue);
            else
            {
                LogError(_key, new Exception("EnsureGet of " + _key + " returned null."));
            }

            return value;
        }

        protected JsonData EnsureGetJsonData(JsonData _object, string _key)
        {
            // An absent key logs and returns null. A present key whose stored node is null also
            // returns null, but without an error.
            JsonData data = null;

            if (_object.ContainsKey(_key))
                data = GetJsonData(_object, _key);
            else
            {
                LogError(_key, new Exception("EnsureGet of " + _key + " returned null."));
            }

            return data;
        }

        // Get(JsonData or model, string|int)
        protected bool GetBool(JsonData _object, int _index, bool _defaultValue = false)
        {
            try
            {
                // Unlike the key overloads, nothing checks for a missing element here. The null
                // from an out-of-range index goes straight into the cast, and any resulting
                // exception is logged under the index number before the default is returned.
                return (bool) GetJsonData(_object, _index);
            }
            catch (Exception ex)
            {
                LogError(_index.ToString(), ex);
            }

            return _defaultValue;
        }

        protected int GetInt(JsonData _object, int _index, int _defaultValue = 0)
        {
            try
            {
                return (int) GetJsonData(_object, _index);
            }
            catch (Exception ex)
            {
                LogError(_index.ToString(), ex);
            }

            return _defaultValue;
        }

        protected float GetFloat(JsonData _object, int _index, float _defaultValue = 0.0f)
        {
            try
            {
                return Convert.ToSingle((double) GetJsonData(_object, _index));
            }
            catch (Exception ex)
            {
                LogError(_index.ToString(), ex);
            }

            return _defaultValue;
        }

        protected string GetString(JsonData _object, int _index, string _defaultValue = null)
        {
            try
            {
                // An out-of-range index or a null element gives null here, not _defaultValue; only
                // a failing cast falls through to the default.
                JsonData jsonData = GetJsonData(_object, _index);
                return jsonData == null ? null : (string) jsonData;
            }
            catch (Exception ex)
            {
                LogError(_index.ToString(), ex);
            }

            return _defaultValue;
        }

        /// <summary>
        /// An index at or past Count returns null without logging. A negative index such as -1
        /// passes the check and reaches the indexer, and the exception it throws is logged under
        /// the index.
        /// </summary>
        protected JsonData GetJsonData(JsonData _array, int _index)
        {
            try
            {
                if (_array.Count > _index)
                    return _array[_index];
            }
            catch (Exception ex)
            {
                LogError(_index.ToString(), ex);
            }

            return null;
        }

        // EnsuredGet(JsonData or model, string|int)
        protected bool EnsureGetBool(JsonData _array, int _index, bool _defaultValue = false)
        {
            // Count is read outside any try, so _array must be non-null. An index past the end
            // logs an error and keeps _defaultValue.
            bool value = _defaultValue;

            if (_array.Count > _index)
                value = GetBool(_array, _index, _defaultValue);
            else
            {
                LogError(_index.ToString(), new Exception("EnsureGet of index " + _index + " returned null."));
            }

            return value;
        }

        protected int EnsureGetInt(JsonData _array, int _index, int _defaultValue = 0)
        {
            int value = _defaultValue;

            if (_array.Count > _index)
                value = GetInt(_array, _index, _defaultValue);
            else
            {
                LogError(_index.ToString(), new Exception("EnsureGet of index " + _index + " returned null."));
            }

            return value;
        }

        protected float EnsureGetFloat(JsonData _array, int _index, float _defaultValue = 0.0f)
        {
            float value = _defaultValue;

            if (_array.Count > _index)
                value = GetFloat(_array, _index, _defaultValue);
            else
            {
                LogError(_index.ToString(), new Exception("EnsureGet of index " + _index + " returned null."));
            }

            return value;
        }

        protected string EnsureGetString(JsonData _array, int _index, string _defaultValue = null)
        {
            string value = _defaultValue;

            if (_array.Count > _index)
                value = GetString(_array, _index, _defaultValue);
            else
            {
                LogError(_index.ToString(), new Exception("EnsureGet of index " + _index + " returned null."));
            }

            return value;
        }

        protected JsonData EnsureGetJsonData(JsonData _array, int _index)
        {
            JsonData data = null;

            if (_array.Count > _index)
                data = GetJsonData(_array, _index);
            else
            {
                LogError(_index.ToString(), new Exception("EnsureGet of index " + _index + " returned null."));
            }

            return data;
        }


        // list

        protected List<bool> GetBoolList(JsonData _data, string _arrayName)
        {
            // A missing key or a non-array value gives an empty list and logs no error. Each
            // element that fails conversion is logged by its index and stored as false, so the
            // list length always equals the array length.
            List<bool> list = new List<bool>();
            var array = GetJsonData(_data, _arrayName);
            if (array != null && array.GetJsonType() == JsonType.Array)
            {
                for (int i = 0; i < array.Count; i++)
                {
                    var value = GetBool(array, i, false);
                    list.Add(value);
                }
            }

            return list;
        }

        protected List<int> GetIntList(JsonData _data, string _arrayName)
        {
            List<int> list = new List<int>();
            var array = GetJsonData(_data, _arrayName);
            if (array != null && array.GetJsonType() == JsonType.Array)
            {
                for (int i = 0; i < array.Count; i++)
                {
                    var value = GetInt(array, i, 0);
                    list.Add(value);
                }
            }

            return list;
        }

        protected List<float> GetFloatList(JsonData _data, string _arrayName)
        {
            List<float> list = new List<float>();
            var array = GetJsonData(_data, _arrayName);
            if (array != null && array.GetJsonType() == JsonType.Array)
            {
                for (int i = 0; i < array.Count; i++)
                {
                    var value = GetFloat(array, i, 0f);
                    list.Add(value);
                }
            }

            return list;
        }

        protected List<string> GetStringList(JsonData _data, string _arrayName)
        {
            // Null elements and failed casts both become null entries.
            List<string> list = new List<string>();
            var array = GetJsonData(_data, _arrayName);
            if (array != null && array.GetJsonType() == JsonType.Array)
            {
                for (int i = 0; i < array.Count; i++)
                {
                    var value = GetString(array, i, null);
                    list.Add(value);
                }
            }

            return list;
        }

        protected List<JsonData> GetJsonDataList(JsonData _data, string _arrayName)
        {
            // Entries are the array's own nodes, in order, including any null ones.
            List<JsonData> list = new List<JsonData>();
            var array = GetJsonData(_data, _arrayName);
            if (array != null && array.GetJsonType() == JsonType.Array)
            {
                for (int i = 0; i < array.Count; i++)
                {
                    var value = GetJsonData(array, i);
                    list.Add(value);
                }
            }

            return list;
        }

        // GetOrDefault(JsonData or model, string|int, defaultValue)
        protected bool GetBoolIfNotNull(JsonData _object, string _key, bool _defaultValue = false)
        {
            // Unlike EnsureGet, an absent or null-valued key returns _defaultValue without
            // logging; only a failing conversion of a present value is logged. ContainsKey runs
            // first, so the indexer is never reached for a missing key.
            if (_object.ContainsKey(_key) && _object[_key] != null)
                return GetBool(_object, _key, _defaultValue);
            return _defaultValue;
        }

        protected int GetIntIfNotNull(JsonData _object, string _key, int _defaultValue = 0)
        {
            if (_object.ContainsKey(_key) && _object[_key] != null)
                return GetInt(_object, _key, _defaultValue);
            return _defaultValue;
        }

        protected float GetFloatIfNotNull(JsonData _object, string _key, float _defaultValue = 0.0f)
        {
            if (_object.ContainsKey(_key) && _object[_key] != null)
                return GetFloat(_object, _key, _defaultValue);
            return _defaultValue;
        }

        protected string GetStringIfNotNull(JsonData _object, string _key, string _defaultValue = null)
        {
            if (_object.ContainsKey(_key) && _object[_key] != null)
                return GetString(_object, _key, _defaultValue);
            return _defaultValue;
        }

        protected JsonData GetJsonDataIfNotNull(JsonData _object, string _key)
        {
            if (_object.ContainsKey(_key) && _object[_key] != null)
                return GetJsonData(_object, _key);
            return null;
        }

        #endregion

        #region ToObject

        protected T ToObject<T>(JsonData _object, string _key, T _defaultValue = default(T))
        {
            try
            {
                // Serializes the child node back to JSON text and maps that text to T with
                // JsonMapper. Any exception from the lookup or the mapping is logged under the
                // key, and _defaultValue is returned.
                return JsonMapper.ToObject<T>(_object[_key].ToJson());
            }
            catch (Exception ex)
            {
                LogError(_key, ex);
            }

            return _defaultValue;
        }

        protected T ToObject<T>(JsonData _array, int _index, T _defaultValue = default(T))
        {
            try
            {
                // Works like the key overload but logs under the index. An index past the end
                // fails in the indexer and is logged.
                return JsonMapper.ToObject<T>(_array[_index].ToJson());
            }
            catch (Exception ex)
            {
                LogError(_index.ToString(), ex);
            }

            return _defaultValue;
        }

        #endregion
    }
}
