/*
 * Wraps the Xamarin.Essentials Preferences store as a string key/value store that reports outcomes
 * through instance state instead of return values. Each public call sets ErrorCode and Message, so
 * a caller reads them right after each call, before the next call overwrites them. Load, Add and
 * Update first reject empty input, then look the key up through GetData or ContainsKey, where a
 * null from Preferences means the key is absent. Only a successful Load fills Result. The other
 * calls clear it.
 */
using Xamarin.Essentials;

namespace QuaviVex.LocalStorageLib
{
    public class LocalStorage
    {
        /// <summary>
        /// Load, Add, Update, Delete and Clear reset this to null; only a Load that finds its key
        /// assigns a new Data.
        /// </summary>
        public Data Result { get; private set; }
        /// <summary>
        /// Holds an ErrorCodes value cast to int from the latest call, and is 0 (Success) before
        /// any call has failed.
        /// </summary>
        public int ErrorCode { get; private set; }
        /// <summary>
        /// Empty on success; otherwise a fixed text or the caught exception's message.
        /// </summary>
        public string Message { get; private set; }

        public void Init()
        {
            try
            { }
            catch (System.Exception ex)
            {
                ErrorCode = (int)ErrorCodes.Exception;
                Message = ex.Message;
                Result = null;
            }
        }

        public void Load(string key)
        {
            // Cleared first so that every early return and the catch leave Result null; only the
            // final success step assigns it.
            Result = null;

            try
            {
                //Проверка ключа на пустоту
                if (string.IsNullOrEmpty(key))
                {
                    ErrorCode = (int)ErrorCodes.KeyEmpty;
                    Message = "Key cannot empty";
                    return;
                }

                //Загрузка данных
                var data = GetData(key);

                //Проверка на существование ключа
                if (data == null)
                {
                    // GetData passes null as the default, so null here means Preferences has no
                    // entry for the key.
                    ErrorCode = (int)ErrorCodes.NotFound;
                    Message = "Key not found";
                    return;
                }

                //Заполнение объекта ответа
                var result = new Data
                {
                    Key = key,
                    Value = data
                };

                //Успешное завершение офрмления ответа
                ErrorCode = (int)ErrorCodes.Success;
                Message = "";
                // The returned Data carries only Key and Value; its own ErrorCode and ErrorMessage
                // stay at their defaults, and the outcome lives on this class instead.
                Result = result;
            }
            catch (System.Exception ex)
            {
                ErrorCode = (int)ErrorCodes.Exception;
                Message = ex.Message;
            }
        }

        public void Add(Data data)
        {
            Result = null;
            try
            {
                //Проверка ключа на пустоту
                if (string.IsNullOrEmpty(data.Key))
                {
                    // If data itself is null, reading Key throws inside the try and the catch
                    // reports ErrorCodes.Exception instead of KeyEmpty.
                    ErrorCode = (int)ErrorCodes.KeyEmpty;
                    Message = "Key is empty";
                    return;
                }

                //Проверка значения на пустоту
                if (string.IsNullOrEmpty(data.Value))
                {
                    // Null and empty values are both rejected here, before any storage access.
                    ErrorCode = (int)ErrorCodes.ValueEmpty;
                    Message = "Value is empty";
                    return;
                }

                //Проверка существования такого ключа
                var dataExists = ContainsKey(data.Key);
                // Add never overwrites: an existing key keeps its stored value and the call
                // reports KeyAlreadyExists, so changing a value must go through Update.
                if (dataExists == true)
                {
                    ErrorCode = (int)ErrorCodes.KeyAlreadyExists;
                    Message = "Key already exists";
                    return;
                }

                //Добавление данных
                Set(data.Key, data.Value);

                //Успешное завершение оформления ответа
                ErrorCode = (int)ErrorCodes.Success;
                Message = "";
            }
            catch (System.Exception ex)
            {
                ErrorCode = (int)ErrorCodes.Exception;
                Message = ex.Message;
                return;
            }
        }

        public void Update(Data data)
        {
            Result = null;

            try
            {
                //Проверка ключа на пустоту
                if (string.IsNullOrEmpty(data.Key))
                {
                    ErrorCode = (int)ErrorCodes.KeyEmpty;
                    Message = "Key is empty";
                    return;
                }

                //Проверка значения на пустоту
                if (string.IsNullOrEmpty(data.Value))
                {
                    ErrorCode = (int)ErrorCodes.ValueEmpty;
                    Message = "Value is empty";
                    return;
                }

                //Проверка существования такого ключа
                var dataExists = ContainsKey(data.Key);

                // Update mirrors Add: it writes only when the key is already present and reports
                // NotFound otherwise, so it never creates a new key.
                if (dataExists == true)
                {
                    //Изменение данных
                    Set(data.Key, data.Value);

                    //Успешное завершение оформления ответа
                    ErrorCode = (int)ErrorCodes.Success;
                    Message = "";
                }
                else
                {
                    //Оформление ответа
                    ErrorCode = (int)ErrorCodes.NotFound;
                    Message = "Key not found";
                    return;
                }
            }
            catch (System.Exception ex)
            {
                ErrorCode = (int)ErrorCodes.Exception;
                Message = ex.Message;
                return;
            }
        }

        public void Delete(string key)
        {
            Result = null;

            try
            {
                //Проверка ключа на пустоту
                if (string.IsNullOrEmpty(key))
                {
                    ErrorCode = (int)ErrorCodes.KeyEmpty;
                    Message = "Key is empty";
                    return;
                }

                //Удаление данных
                Remove(key);

                //Успешное заврешение оформления ответа
                ErrorCode = (int)ErrorCodes.Success;
                // Success is reported whether or not the key existed, since Delete does no
                // ContainsKey check before removing.
                Message = "";
            }
            catch (System.Exception ex)
            {
                ErrorCode = (int)ErrorCodes.Exception;
                Message = ex.Message;
            }
        }

        /// <summary>
        /// Unlike the other operations this has no try/catch, so an exception from
        /// Preferences.Clear reaches the caller and leaves ErrorCode, Message and Result as they
        /// were.
        /// </summary>
        public void Clear()
        {
            //Удаление всех данных
            RemoveAll();

            //Оформление ответа
            ErrorCode = (int)ErrorCodes.Success;
            Message = "";
            Result = null;
        }

        private string GetData(string key)
        {
            return Preferences.Get(key, null);
        }

        /// <summary>
        /// Preferences.Set returns only after the value is written.
        /// </summary>
        private void Set(string key, string value)
        {
            Preferences.Set(key, value);
        }
        private void Remove(string key)
        {
            Preferences.Remove(key);
        }
        private void RemoveAll()
        {
            // Empties the whole default Preferences store, including keys that other code wrote
            // there outside this class.
            Preferences.Clear();
        }
        /// <summary>
        /// Presence means a non-null stored value: any string, including an empty one, makes this
        /// true.
        /// </summary>
        private bool ContainsKey(string key)
        {
            var data = Preferences.Get(key, null);
            // Add and Update call this before Set, so a key counts as present exactly when Load
            // would find it.
            if (data == null) return false;
            else return true;
        }
    }

    /// <summary>
    /// ErrorCode exposes these as plain ints, so changing a number changes what callers receive for
    /// that outcome.
    /// </summary>
    public enum ErrorCodes
    {
        Success = 0,
        Exception = 1,
        NotFound = 2,
        KeyEmpty = 3,
        ValueEmpty = 4,
        KeyAlreadyExists = 5
    }
}
