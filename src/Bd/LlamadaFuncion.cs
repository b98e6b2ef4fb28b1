using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Dalrazo.Bd.Llamadas.Funcion {
	/// <summary>
	/// Llama a funciones de la base de datos dentro de la transacción del llamante.
	/// </summary>
	public static class LlamadaFuncion {
		/// <summary>
		/// Ejecuta <c>SELECT funcion(:parametro, ...) FROM DUAL</c> en la transacción indicada.
		/// </summary>
		/// <param name="p_transaccion">La transacción en la que se ejecuta la llamada.</param>
		/// <param name="p_funcion">Nombre de la función, con su paquete.</param>
		/// <param name="p_parametros">Argumentos de la función, en el orden en que la función los recibe.</param>
		/// <returns>El valor devuelto por la función, o null si es nulo.</returns>
		public static object Ejecuta(IDbTransaction p_transaccion, string p_funcion, IDictionary<string, object> p_parametros) {
			using(IDbCommand comando = p_transaccion.Connection.CreateCommand()) {
				comando.Transaction = p_transaccion;
				comando.CommandText = string.Format("SELECT {0}({1}) FROM DUAL", p_funcion, string.Join(", ", p_parametros.Keys.Select(p => ":" + p)));
				foreach(var parametro in p_parametros) {
					IDbDataParameter parametroBd = comando.CreateParameter();
					parametroBd.ParameterName = parametro.Key;
					parametroBd.Value = parametro.Value ?? DBNull.Value;
					comando.Parameters.Add(parametroBd);
				}
				object resultado = comando.ExecuteScalar();
				return resultado == DBNull.Value ? null : resultado;
			}
		}
	}
}
