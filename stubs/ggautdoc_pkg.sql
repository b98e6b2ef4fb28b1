-- Stand-in for the ERP database's package GGAUTDOC_PKG (Oracle), for PostgreSQL.
-- It is not the ERP's package: it only looks the templates up in a table of its own, so that the
-- library's SQL (SELECT GGAUTDOC_PKG.PLANTILLA(...) FROM DUAL) runs here unchanged.
-- It can be loaded more than once.

CREATE SCHEMA IF NOT EXISTS ggautdoc_pkg;

-- Template assignments: group, company, document type, series, option, sale/purchase type.
CREATE TABLE IF NOT EXISTS ggautdoc_pkg.asignaciones (
	empgrupo_cod text NOT NULL,
	emp_cod text NOT NULL,
	documento text NOT NULL,
	serie text NOT NULL,
	opcion text NOT NULL,
	tip_vc text NOT NULL,
	plantilla text NOT NULL,
	PRIMARY KEY (empgrupo_cod, emp_cod, documento, serie, opcion, tip_vc)
);

-- Template of a document of the given sale/purchase type; with none, of any type (sales first).
CREATE OR REPLACE FUNCTION ggautdoc_pkg.dame_plantilla(p_empgrupo_cod text, p_emp_cod text, p_documento text, p_serie text, p_opcion text, p_tip_vc text)
RETURNS text LANGUAGE plpgsql STABLE AS $$
DECLARE
	v_plantilla text;
BEGIN
	SELECT a.plantilla INTO v_plantilla FROM ggautdoc_pkg.asignaciones a
	WHERE a.empgrupo_cod = p_empgrupo_cod AND a.emp_cod = p_emp_cod AND a.documento = p_documento
		AND a.serie = p_serie AND a.opcion = p_opcion AND (p_tip_vc IS NULL OR a.tip_vc = p_tip_vc)
	ORDER BY a.tip_vc DESC LIMIT 1;
	IF NOT FOUND THEN
		RAISE EXCEPTION 'No hay plantilla para el documento % de la serie %', p_documento, p_serie;
	END IF;
	RETURN v_plantilla;
END $$;

-- Template of a document, whatever its sale/purchase type.
CREATE OR REPLACE FUNCTION ggautdoc_pkg.plantilla(p_empgrupo_cod text, p_emp_cod text, p_documento text, p_serie text, p_opcion text)
RETURNS text LANGUAGE sql STABLE AS $$
	SELECT ggautdoc_pkg.dame_plantilla(p_empgrupo_cod, p_emp_cod, p_documento, p_serie, p_opcion, NULL)
$$;

-- Oracle's one-row table.
CREATE OR REPLACE VIEW public.dual AS SELECT 'X'::varchar(1) AS dummy;

-- Sample assignments, used by the tests and the example.
INSERT INTO ggautdoc_pkg.asignaciones VALUES
	('01', '001', 'ALBARANES', 'A1', 'NORMAL', 'V', 'ALBARAN_NORMAL'),
	('01', '001', 'ALBETIQ', 'VA1', 'NORMAL', 'V', 'ETIQUETA_ALBARAN'),
	('01', '001', 'FACTURAS', 'F1', 'NORMAL', 'V', 'FACTURA_VENTA'),
	('01', '001', 'FACTURAS', 'F1', 'NORMAL', 'C', 'FACTURA_COMPRA'),
	('01', '001', 'OFERTAS', 'O1', 'NORMAL', 'V', 'OFERTA_VENTA'),
	('01', '001', 'OFERTAS', 'O1', 'NORMAL', 'C', 'OFERTA_COMPRA'),
	('01', '001', 'PEDIDOS', 'P1', 'NORMAL', 'V', 'PEDIDO_NORMAL')
ON CONFLICT DO NOTHING;
