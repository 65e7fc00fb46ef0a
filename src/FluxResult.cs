namespace MIROLIX.Flux.Result
{
    using System;

    /// <summary>
    /// Resultado de una llamada: éxito, o fallo con su excepción
    /// </summary>
    public class FluxResult
    {
        /// <summary>
        /// Nombre de la clase que registró el resultado
        /// </summary>
        public string ClassName { get; private set; }

        /// <summary>
        /// Excepción del fallo; null si la llamada tuvo éxito
        /// </summary>
        public Exception Exception { get; private set; }

        /// <summary>
        /// true si la llamada tuvo éxito
        /// </summary>
        public bool Success
        {
            get { return this.Exception == null; }
        }

        /// <summary>
        /// Resultado de éxito
        /// </summary>
        public FluxResult(string className)
        {
            this.ClassName = className;
        }

        /// <summary>
        /// Resultado de fallo
        /// </summary>
        public FluxResult(string className, Exception exception)
        {
            this.ClassName = className;
            this.Exception = exception;
        }
    }
}
