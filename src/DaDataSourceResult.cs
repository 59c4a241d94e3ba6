using System;

namespace DorreVik.Addresses.DaData.Source
{
    /// <summary>
    /// Стабильное состояние ответа внешнего источника.
    /// </summary>
    public enum DaDataSourceStatus
    {
        /// <summary>Источник вернул значение.</summary>
        Success,

        /// <summary>Запрос отклонён до обращения к источнику или источником.</summary>
        InvalidRequest,

        /// <summary>Источник не принял маркер или секретный ключ.</summary>
        Unauthorized,

        /// <summary>Источник не нашёл объект.</summary>
        NotFound,

        /// <summary>Превышено число запросов к источнику.</summary>
        RateLimited,

        /// <summary>Источник недоступен.</summary>
        Unavailable,

        /// <summary>Ответ источника не разобран.</summary>
        InvalidResponse,

        /// <summary>Ответ источника неполон.</summary>
        Incomplete
    }

    /// <summary>
    /// Нормализованный результат загрузки из внешнего источника.
    /// </summary>
    public sealed class DaDataSourceResult<T>
    {
        /// <summary>
        /// The constructor is private so every instance comes from Success or Failure. That keeps
        /// Value meaningful only on success and ObservedAt always set.
        /// </summary>
        private DaDataSourceResult(
            DaDataSourceStatus status,
            T value,
            string errorMessage,
            DateTimeOffset? observedAt)
        {
            Status = status;
            Value = value;
            ErrorMessage = errorMessage;
            ObservedAt = observedAt;
        }

        public DaDataSourceStatus Status { get; }

        public T Value { get; }

        public string ErrorMessage { get; }

        public DateTimeOffset? ObservedAt { get; }

        public bool IsSuccess => Status == DaDataSourceStatus.Success;

        public static DaDataSourceResult<T> Success(
            T value,
            DateTimeOffset? observedAt = null)
        {
            // A missing observation time is stamped with the current UTC time, so these factories
            // never produce a null ObservedAt. ErrorMessage is always null on success.
            return new DaDataSourceResult<T>(
                DaDataSourceStatus.Success,
                value,
                null,
                observedAt ?? DateTimeOffset.UtcNow);
        }

        public static DaDataSourceResult<T> Failure(
            DaDataSourceStatus status,
            string errorMessage = null,
            DateTimeOffset? observedAt = null)
        {
            // Rejecting Success here keeps IsSuccess true only for results built by the Success
            // factory, which carry a value.
            if (status == DaDataSourceStatus.Success)
            {
                throw new ArgumentException(
                    "Для состояния Success используется фабрика Success.",
                    nameof(status));
            }

            // Failures carry default(T), which is null for list and class types. Check IsSuccess
            // before reading Value.
            return new DaDataSourceResult<T>(
                status,
                default(T),
                errorMessage,
                observedAt ?? DateTimeOffset.UtcNow);
        }
    }
}
