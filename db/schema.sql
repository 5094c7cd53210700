-- Esquema de la base de datos de la facultad (T-SQL de SQL Server).
-- Tablas, el tipo tabla de los reportes y los cuatro procedimientos que llama el programa.

CREATE TABLE dbo.Facultad (
    clave_facultad INT NOT NULL PRIMARY KEY,
    nombre_facultad VARCHAR(200) NOT NULL,
    Logotipo VARBINARY(MAX) NULL
);

CREATE TABLE dbo.Materias (
    clave_materia NUMERIC(6,0) NOT NULL PRIMARY KEY,
    nombre_materia VARCHAR(120) NOT NULL
);

CREATE TABLE dbo.Profesores (
    rpe_profesor NUMERIC(6,0) NOT NULL PRIMARY KEY,
    nombre VARCHAR(150) NOT NULL,
    abreviatura VARCHAR(20) NULL
);

CREATE TABLE dbo.Aulas (
    salon VARCHAR(20) NOT NULL PRIMARY KEY,
    capacidad INT NOT NULL
);

CREATE TABLE dbo.ProfesoresMateriasHorario (
    clave_ciclo_escolar VARCHAR(9) NOT NULL,
    periodo VARCHAR(2) NOT NULL,
    clave_materia NUMERIC(6,0) NOT NULL,
    clave_grupo VARCHAR(3) NOT NULL,
    rpe_profesor NUMERIC(6,0) NOT NULL,
    clave_plan_estudios NUMERIC(4,0) NOT NULL,
    clave_carrera VARCHAR(10) NOT NULL,
    nivel SMALLINT NOT NULL,
    clave_grado VARCHAR(5) NULL,
    clave_habitat VARCHAR(10) NULL,
    dias VARCHAR(50) NULL,
    horario VARCHAR(100) NULL,
    salon VARCHAR(20) NULL,
    capacidad_intermedia INT NULL,
    capacidad INT NULL,
    PRIMARY KEY (clave_ciclo_escolar, periodo, clave_materia, clave_grupo, rpe_profesor)
);

CREATE TABLE dbo.MateriasxPlanEstudio (
    clave_materia NUMERIC(6,0) NOT NULL,
    clave_plan_estudios NUMERIC(4,0) NOT NULL,
    clave_carrera VARCHAR(10) NOT NULL,
    clave_tipo INT NULL,
    modular BIT NULL,
    numero_parciales INT NULL,
    acepta_literales BIT NULL,
    numero_examenes INT NULL,
    PRIMARY KEY (clave_materia, clave_plan_estudios, clave_carrera)
);

CREATE TABLE dbo.MateriasPonderaciones (
    clave_materia NUMERIC(6,0) NOT NULL,
    clave_carrera VARCHAR(10) NOT NULL,
    clave_plan_estudios NUMERIC(4,0) NOT NULL,
    numero_parcial INT NOT NULL,
    ponderacion NUMERIC(5,2) NULL,
    automatica BIT NULL,
    PRIMARY KEY (clave_materia, clave_carrera, clave_plan_estudios, numero_parcial)
);

CREATE TABLE dbo.MateriasDetalleLaboratorio (
    clave_materia NUMERIC(6,0) NOT NULL,
    clave_carrera VARCHAR(10) NOT NULL,
    clave_plan_estudios NUMERIC(4,0) NOT NULL,
    clave_laboratorio NUMERIC(6,0) NOT NULL,
    PRIMARY KEY (clave_materia, clave_carrera, clave_plan_estudios, clave_laboratorio)
);

CREATE TABLE dbo.TiposEvaluacionOrdinario (
    clave_evaluacion_ordinario INT NOT NULL PRIMARY KEY,
    Porcentaje_examenordinario_en_calificacion_final_ordinaria NUMERIC(5,2) NOT NULL DEFAULT 0,
    Porcentaje_promedioparciales_en_calificacion_final_ordinaria NUMERIC(5,2) NOT NULL DEFAULT 0,
    Porcentaje_trabajo_final_en_calificacion_final_ordinaria NUMERIC(5,2) NOT NULL DEFAULT 0,
    Porcentaje_proyecto_final_en_calificacion_final_ordinaria NUMERIC(5,2) NOT NULL DEFAULT 0,
    Porcentaje_Laboratorio_practica_en_calificacion_final_ordinaria NUMERIC(5,2) NOT NULL DEFAULT 0,
    utiliza_promedio_parcial BIT NULL,
    clave_maestra INT NOT NULL DEFAULT 0,
    requiere_laboratorio BIT NULL,
    captura_manual_promedio_parcial BIT NULL,
    requiere_eo_aprobado BIT NULL,
    requiere_promedio_tp BIT NULL
);

CREATE TABLE dbo.MateriasDetalleEvaluacionOrdinario (
    clave_materia NUMERIC(6,0) NOT NULL,
    clave_plan_estudios NUMERIC(4,0) NOT NULL,
    clave_evaluacion_ordinario INT NOT NULL,
    PRIMARY KEY (clave_materia, clave_plan_estudios)
);

CREATE TABLE dbo.CalendarioProcesos (
    id_proceso INT NOT NULL,
    id_tipo_proceso INT NOT NULL,
    clave_ciclo_escolar VARCHAR(9) NOT NULL,
    periodo VARCHAR(2) NOT NULL,
    fecha_inicial DATETIME NULL,
    fecha_final DATETIME NULL,
    PRIMARY KEY (id_proceso, id_tipo_proceso, clave_ciclo_escolar, periodo)
);

CREATE TABLE dbo.Alumnos (
    clave_unica NUMERIC(10,0) NOT NULL PRIMARY KEY,
    apellido_paterno VARCHAR(60) NULL,
    apellido_materno VARCHAR(60) NULL,
    nombre VARCHAR(80) NULL,
    email VARCHAR(120) NULL,
    email_jalvivio VARCHAR(120) NULL,
    tipo_ingreso NUMERIC(2,0) NULL,
    fotografia VARBINARY(MAX) NULL
);

CREATE TABLE dbo.AlumnosCarreras (
    clave_unica NUMERIC(10,0) NOT NULL,
    clave_carrera VARCHAR(10) NOT NULL,
    clave_plan_estudios NUMERIC(4,0) NOT NULL,
    generacion NUMERIC(4,0) NULL,
    activo BIT NOT NULL,
    PRIMARY KEY (clave_unica, clave_carrera, clave_plan_estudios)
);

CREATE TABLE dbo.Aspirantes (
    ficha NUMERIC(10,0) NOT NULL PRIMARY KEY,
    cicloescol VARCHAR(9) NULL
);

CREATE TABLE dbo.AlumnosPagos (
    clave_unica NUMERIC(10,0) NOT NULL,
    ciclo_escolar VARCHAR(9) NOT NULL,
    clave_pago NUMERIC(3,0) NOT NULL,
    pagos_al_corriente BIT NULL,
    prorroga_pago BIT NULL,
    PRIMARY KEY (clave_unica, ciclo_escolar, clave_pago)
);

CREATE TABLE dbo.AlumnosInscripciones (
    clave_unica NUMERIC(10,0) NOT NULL,
    clave_ciclo_escolar VARCHAR(9) NOT NULL,
    periodo VARCHAR(2) NOT NULL,
    clave_materia NUMERIC(6,0) NOT NULL,
    clave_grupo VARCHAR(3) NOT NULL,
    cve_plan_estudios NUMERIC(4,0) NULL,
    cve_carrera VARCHAR(10) NULL,
    num_oportunidad NUMERIC(2,0) NULL,
    id_tipo_modalidad NUMERIC(2,0) NULL,
    activo NUMERIC(1,0) NULL,
    generacion NUMERIC(4,0) NULL,
    clave_materia_revalidacion_normal NUMERIC(6,0) NULL,
    PRIMARY KEY (clave_unica, clave_ciclo_escolar, periodo, clave_materia)
);

CREATE TABLE dbo.AlumnosExamenes (
    clave_unica NUMERIC(10,0) NOT NULL,
    clave_materia NUMERIC(6,0) NOT NULL,
    clave_ciclo_escolar VARCHAR(9) NOT NULL,
    periodo VARCHAR(2) NOT NULL,
    clave_tipo_examen INT NOT NULL,
    no_recibo VARCHAR(20) NULL,
    PRIMARY KEY (clave_unica, clave_materia, clave_ciclo_escolar, periodo, clave_tipo_examen)
);

CREATE TABLE dbo.AlumnosParciales (
    clave_unica NUMERIC(10,0) NOT NULL,
    clave_ciclo_escolar VARCHAR(9) NOT NULL,
    periodo VARCHAR(2) NOT NULL,
    clave_grupo VARCHAR(3) NOT NULL,
    clave_materia NUMERIC(6,0) NOT NULL,
    cve_plan_estudios NUMERIC(4,0) NULL,
    clave_tipo_examen INT NOT NULL,
    numero_parcial INT NULL,
    calificacion VARCHAR(5) NULL,
    numero_faltas INT NULL,
    numero_clases INT NULL,
    fecha_modificacion DATETIME NULL,
    modifico VARCHAR(30) NULL,
    activo NUMERIC(1,0) NULL,
    cve_carrera VARCHAR(10) NULL,
    generacion NUMERIC(4,0) NULL,
    fecha_aplicacion_examen DATETIME NULL,
    fecha_captura DATETIME NULL,
    fecha_entrega_calificaciones DATETIME NULL,
    mes INT NULL,
    id_modalidad_sd INT NULL
);

CREATE TABLE dbo.AlumnosParciales_PagosPendientes (
    clave_unica NUMERIC(10,0) NOT NULL,
    clave_ciclo_escolar VARCHAR(9) NOT NULL,
    periodo VARCHAR(2) NOT NULL,
    clave_grupo VARCHAR(3) NOT NULL,
    clave_materia NUMERIC(6,0) NOT NULL,
    cve_plan_estudios NUMERIC(4,0) NULL,
    clave_tipo_examen INT NOT NULL,
    numero_parcial INT NULL,
    calificacion VARCHAR(5) NULL,
    numero_faltas INT NULL,
    numero_clases INT NULL,
    fecha_modificacion DATETIME NULL,
    modifico VARCHAR(30) NULL,
    activo NUMERIC(1,0) NULL,
    cve_carrera VARCHAR(10) NULL,
    generacion NUMERIC(4,0) NULL,
    fecha_aplicacion_examen DATETIME NULL,
    fecha_captura DATETIME NULL,
    fecha_entrega_calificaciones DATETIME NULL,
    mes INT NULL,
    id_modalidad_sd INT NULL
);

CREATE TABLE dbo.Kardex (
    clave_unica NUMERIC(10,0) NOT NULL,
    clave_materia NUMERIC(6,0) NOT NULL,
    clave_grupo VARCHAR(3) NULL,
    cve_plan_estudios NUMERIC(4,0) NULL,
    cve_carrera VARCHAR(10) NULL,
    periodo VARCHAR(2) NOT NULL,
    clave_ciclo_escolar VARCHAR(9) NOT NULL,
    numero_acta VARCHAR(20) NULL,
    fecha_acta DATETIME NULL,
    estado_materia CHAR(1) NULL,
    numero_oportunidad NUMERIC(2,0) NULL,
    numero_asistencias INT NULL,
    modifico VARCHAR(30) NULL,
    fecha_modificacion DATETIME NULL,
    id_tipo_modalidad NUMERIC(2,0) NULL,
    activo NUMERIC(1,0) NULL,
    generacion NUMERIC(4,0) NULL,
    fecha_entrega_calificaciones DATETIME NULL,
    tipo_registro_kardex INT NULL,
    examen_acreditacion INT NULL,
    mesregularizacion INT NULL,
    modificado VARCHAR(30) NULL,
    id_modalidad_sd INT NULL,
    clave_tipo_autorizacion INT NULL,
    rpe_profesor NUMERIC(6,0) NULL,
    clave_tipo_examen INT NOT NULL,
    calificacion VARCHAR(5) NULL
);

CREATE TABLE dbo.Kardex_PagosPendientes (
    clave_unica NUMERIC(10,0) NOT NULL,
    clave_materia NUMERIC(6,0) NOT NULL,
    clave_grupo VARCHAR(3) NULL,
    cve_plan_estudios NUMERIC(4,0) NULL,
    cve_carrera VARCHAR(10) NULL,
    periodo VARCHAR(2) NOT NULL,
    clave_ciclo_escolar VARCHAR(9) NOT NULL,
    numero_acta VARCHAR(20) NULL,
    fecha_acta DATETIME NULL,
    estado_materia CHAR(1) NULL,
    numero_oportunidad NUMERIC(2,0) NULL,
    numero_asistencias INT NULL,
    modifico VARCHAR(30) NULL,
    fecha_modificacion DATETIME NULL,
    id_tipo_modalidad NUMERIC(2,0) NULL,
    activo NUMERIC(1,0) NULL,
    generacion NUMERIC(4,0) NULL,
    fecha_entrega_calificaciones DATETIME NULL,
    tipo_registro_kardex INT NULL,
    examen_acreditacion INT NULL,
    mesregularizacion INT NULL,
    modificado VARCHAR(30) NULL,
    id_modalidad_sd INT NULL,
    clave_tipo_autorizacion INT NULL,
    rpe_profesor NUMERIC(6,0) NULL,
    clave_tipo_examen INT NOT NULL,
    calificacion VARCHAR(5) NULL
);
GO

CREATE TYPE dbo.ListadoGruposType AS TABLE (
    clave_materia VARCHAR(10) NOT NULL,
    clave_grupo VARCHAR(3) NOT NULL
);
GO

-- Libera las calificaciones parciales retenidas de los alumnos del grupo que ya están al corriente
-- en sus pagos (2 y 10 del ciclo, o con prórroga): pasan de AlumnosParciales_PagosPendientes a
-- AlumnosParciales.
CREATE PROCEDURE dbo.ActualizaCalificacionesBloqueadas
    @ciclo CHAR(9),
    @periodo CHAR(2),
    @clave_grupo CHAR(3),
    @clave_materia INT,
    @ordinario BIT
AS
BEGIN
    INSERT INTO AlumnosParciales (clave_unica, clave_ciclo_escolar, periodo, clave_grupo, clave_materia, cve_plan_estudios,
        clave_tipo_examen, numero_parcial, calificacion, numero_faltas, numero_clases, fecha_modificacion, modifico, activo,
        cve_carrera, generacion, fecha_aplicacion_examen, fecha_captura, fecha_entrega_calificaciones, mes, id_modalidad_sd)
    SELECT p.clave_unica, p.clave_ciclo_escolar, p.periodo, p.clave_grupo, p.clave_materia, p.cve_plan_estudios,
        p.clave_tipo_examen, p.numero_parcial, p.calificacion, p.numero_faltas, p.numero_clases, p.fecha_modificacion, p.modifico, p.activo,
        p.cve_carrera, p.generacion, p.fecha_aplicacion_examen, p.fecha_captura, p.fecha_entrega_calificaciones, p.mes, p.id_modalidad_sd
    FROM AlumnosParciales_PagosPendientes p
    WHERE p.clave_ciclo_escolar = @ciclo AND p.periodo = @periodo AND p.clave_grupo = @clave_grupo AND p.clave_materia = @clave_materia
      AND EXISTS (SELECT 1 FROM AlumnosPagos ap WHERE ap.clave_unica = p.clave_unica AND ap.ciclo_escolar = @ciclo AND ap.clave_pago IN (2, 10))
      AND NOT EXISTS (SELECT 1 FROM AlumnosPagos ap WHERE ap.clave_unica = p.clave_unica AND ap.ciclo_escolar = @ciclo AND ap.clave_pago IN (2, 10)
                      AND ISNULL(ap.pagos_al_corriente, 0) = 0 AND ISNULL(ap.prorroga_pago, 0) = 0)
      AND NOT EXISTS (SELECT 1 FROM AlumnosParciales r WHERE r.clave_unica = p.clave_unica AND r.clave_ciclo_escolar = p.clave_ciclo_escolar
                      AND r.periodo = p.periodo AND r.clave_grupo = p.clave_grupo AND r.clave_materia = p.clave_materia
                      AND r.clave_tipo_examen = p.clave_tipo_examen AND ISNULL(r.numero_parcial, 0) = ISNULL(p.numero_parcial, 0));

    DELETE FROM AlumnosParciales_PagosPendientes
    WHERE clave_ciclo_escolar = @ciclo AND periodo = @periodo AND clave_grupo = @clave_grupo AND clave_materia = @clave_materia
      AND EXISTS (SELECT 1 FROM AlumnosPagos ap WHERE ap.clave_unica = AlumnosParciales_PagosPendientes.clave_unica AND ap.ciclo_escolar = @ciclo AND ap.clave_pago IN (2, 10))
      AND NOT EXISTS (SELECT 1 FROM AlumnosPagos ap WHERE ap.clave_unica = AlumnosParciales_PagosPendientes.clave_unica AND ap.ciclo_escolar = @ciclo
                      AND ap.clave_pago IN (2, 10) AND ISNULL(ap.pagos_al_corriente, 0) = 0 AND ISNULL(ap.prorroga_pago, 0) = 0);
END
GO

-- Lo mismo para el kárdex del grupo: Kardex_PagosPendientes pasa a Kardex.
CREATE PROCEDURE dbo.ActualizaCalificacionesOrdinarioBloqueadas
    @ciclo CHAR(9),
    @periodo CHAR(2),
    @clave_grupo CHAR(3),
    @clave_materia INT,
    @rpe_profesor INT,
    @ordinario BIT
AS
BEGIN
    INSERT INTO Kardex (clave_unica, clave_materia, clave_grupo, cve_plan_estudios, cve_carrera, periodo, clave_ciclo_escolar,
        numero_acta, fecha_acta, estado_materia, numero_oportunidad, numero_asistencias, modifico, fecha_modificacion,
        id_tipo_modalidad, activo, generacion, fecha_entrega_calificaciones, tipo_registro_kardex, examen_acreditacion,
        mesregularizacion, modificado, id_modalidad_sd, clave_tipo_autorizacion, rpe_profesor, clave_tipo_examen, calificacion)
    SELECT p.clave_unica, p.clave_materia, p.clave_grupo, p.cve_plan_estudios, p.cve_carrera, p.periodo, p.clave_ciclo_escolar,
        p.numero_acta, p.fecha_acta, p.estado_materia, p.numero_oportunidad, p.numero_asistencias, p.modifico, p.fecha_modificacion,
        p.id_tipo_modalidad, p.activo, p.generacion, p.fecha_entrega_calificaciones, p.tipo_registro_kardex, p.examen_acreditacion,
        p.mesregularizacion, p.modificado, p.id_modalidad_sd, p.clave_tipo_autorizacion, p.rpe_profesor, p.clave_tipo_examen, p.calificacion
    FROM Kardex_PagosPendientes p
    WHERE p.clave_ciclo_escolar = @ciclo AND p.periodo = @periodo AND p.clave_grupo = @clave_grupo AND p.clave_materia = @clave_materia
      AND EXISTS (SELECT 1 FROM AlumnosPagos ap WHERE ap.clave_unica = p.clave_unica AND ap.ciclo_escolar = @ciclo AND ap.clave_pago IN (2, 10))
      AND NOT EXISTS (SELECT 1 FROM AlumnosPagos ap WHERE ap.clave_unica = p.clave_unica AND ap.ciclo_escolar = @ciclo AND ap.clave_pago IN (2, 10)
                      AND ISNULL(ap.pagos_al_corriente, 0) = 0 AND ISNULL(ap.prorroga_pago, 0) = 0)
      AND NOT EXISTS (SELECT 1 FROM Kardex r WHERE r.clave_unica = p.clave_unica AND r.clave_ciclo_escolar = p.clave_ciclo_escolar
                      AND r.periodo = p.periodo AND r.clave_materia = p.clave_materia AND r.clave_tipo_examen = p.clave_tipo_examen);

    DELETE FROM Kardex_PagosPendientes
    WHERE clave_ciclo_escolar = @ciclo AND periodo = @periodo AND clave_grupo = @clave_grupo AND clave_materia = @clave_materia
      AND EXISTS (SELECT 1 FROM AlumnosPagos ap WHERE ap.clave_unica = Kardex_PagosPendientes.clave_unica AND ap.ciclo_escolar = @ciclo AND ap.clave_pago IN (2, 10))
      AND NOT EXISTS (SELECT 1 FROM AlumnosPagos ap WHERE ap.clave_unica = Kardex_PagosPendientes.clave_unica AND ap.ciclo_escolar = @ciclo
                      AND ap.clave_pago IN (2, 10) AND ISNULL(ap.pagos_al_corriente, 0) = 0 AND ISNULL(ap.prorroga_pago, 0) = 0);
END
GO

-- Alumnos de cada grupo de la lista, en orden de lista, con la calificación pedida:
-- la de un parcial (@numero_parcial), la de un tipo de examen con su estatus (@clave_tipo_examen:
-- 1 ordinario, 2 extraordinario, 3 título), solo la lista (@solo_listado) o el registro completo
-- (@completo). Con @modo_bloqueo_pago = 2 no se muestra lo retenido por pagos pendientes.
CREATE PROCEDURE dbo.SIAE_BG_ListadoCalificacionesGrupos
    @ListaGrupos dbo.ListadoGruposType READONLY,
    @CicloEscolar VARCHAR(9),
    @Periodo VARCHAR(2),
    @numero_parcial INT = NULL,
    @clave_tipo_examen INT = NULL,
    @solo_listado BIT = 0,
    @completo BIT = 0,
    @valida_pagos_pendientes BIT = 1,
    @modo_bloqueo_pago TINYINT = 1
AS
BEGIN
    WITH Parciales AS (
        SELECT clave_unica, clave_materia, clave_grupo, clave_tipo_examen, numero_parcial, calificacion, 0 AS pendiente
        FROM AlumnosParciales
        WHERE clave_ciclo_escolar = @CicloEscolar AND periodo = @Periodo
        UNION ALL
        SELECT clave_unica, clave_materia, clave_grupo, clave_tipo_examen, numero_parcial, calificacion, 1 AS pendiente
        FROM AlumnosParciales_PagosPendientes
        WHERE clave_ciclo_escolar = @CicloEscolar AND periodo = @Periodo AND @modo_bloqueo_pago = 1
    ),
    Kar AS (
        SELECT clave_unica, clave_materia, clave_tipo_examen, calificacion, estado_materia, id_modalidad_sd
        FROM Kardex
        WHERE clave_ciclo_escolar = @CicloEscolar AND periodo = @Periodo
        UNION ALL
        SELECT clave_unica, clave_materia, clave_tipo_examen, calificacion, estado_materia, id_modalidad_sd
        FROM Kardex_PagosPendientes
        WHERE clave_ciclo_escolar = @CicloEscolar AND periodo = @Periodo AND @modo_bloqueo_pago = 1
    ),
    Alumnado AS (
        SELECT ai.clave_materia, ai.clave_grupo, ai.clave_unica,
               ISNULL(a.apellido_paterno, '') + ' ' + ISNULL(a.apellido_materno, '') + ' ' + ISNULL(a.nombre, '') AS Nombre,
               ROW_NUMBER() OVER (PARTITION BY ai.clave_materia, ai.clave_grupo
                                  ORDER BY a.apellido_paterno, a.apellido_materno, a.nombre) AS NumLista
        FROM AlumnosInscripciones ai
        INNER JOIN @ListaGrupos g ON g.clave_materia = CONVERT(VARCHAR(10), ai.clave_materia) AND g.clave_grupo = ai.clave_grupo
        INNER JOIN Alumnos a ON a.clave_unica = ai.clave_unica
        WHERE ai.clave_ciclo_escolar = @CicloEscolar AND ai.periodo = @Periodo
    )
    SELECT al.clave_materia, al.clave_grupo, al.NumLista, al.clave_unica AS Clave, al.Nombre,
        CASE WHEN @solo_listado = 1 THEN NULL
             WHEN @numero_parcial IS NOT NULL THEN
                 (SELECT MAX(p.calificacion) FROM Parciales p WHERE p.clave_unica = al.clave_unica AND p.clave_materia = al.clave_materia
                     AND p.clave_grupo = al.clave_grupo AND p.clave_tipo_examen = 8 AND p.numero_parcial = @numero_parcial)
             ELSE (SELECT MAX(k.calificacion) FROM Kar k WHERE k.clave_unica = al.clave_unica AND k.clave_materia = al.clave_materia
                     AND k.clave_tipo_examen = @clave_tipo_examen)
        END AS CalificacionSolicitada,
        (SELECT MAX(k.estado_materia) FROM Kar k WHERE k.clave_unica = al.clave_unica AND k.clave_materia = al.clave_materia
            AND k.clave_tipo_examen = @clave_tipo_examen) AS EstatusSolicitado,
        fo.RegAdm AS RegAdmFO, ex.RegAdm AS RegAdmExtra, ti.RegAdm AS RegAdmTitulo,
        ISNULL(ti.RegAdm, ISNULL(ex.RegAdm, fo.RegAdm)) AS RegAdm,
        fo.calificacion AS FinalOrdinario, ex.calificacion AS Extra, ti.calificacion AS Titulo,
        MAX(CASE WHEN p.clave_tipo_examen = 9 THEN p.calificacion END) AS PromParcial,
        MAX(CASE WHEN p.clave_tipo_examen = 14 THEN p.calificacion END) AS TrabajoFinal,
        MAX(CASE WHEN p.clave_tipo_examen = 16 THEN p.calificacion END) AS ProyectoFinal,
        MAX(CASE WHEN p.clave_tipo_examen = 15 THEN p.calificacion END) AS LaboratorioPractica,
        MAX(CASE WHEN p.clave_tipo_examen = 17 THEN p.calificacion END) AS TeoricoPractico,
        MAX(CASE WHEN p.clave_tipo_examen = 10 THEN p.calificacion END) AS ExamenOrdinario,
        MAX(CASE WHEN p.clave_tipo_examen = 8 AND p.numero_parcial = 1 THEN p.calificacion END) AS Parcial1,
        MAX(CASE WHEN p.clave_tipo_examen = 8 AND p.numero_parcial = 2 THEN p.calificacion END) AS Parcial2,
        MAX(CASE WHEN p.clave_tipo_examen = 8 AND p.numero_parcial = 3 THEN p.calificacion END) AS Parcial3,
        MAX(CASE WHEN p.clave_tipo_examen = 8 AND p.numero_parcial = 4 THEN p.calificacion END) AS Parcial4,
        MAX(CASE WHEN p.clave_tipo_examen = 8 AND p.numero_parcial = 5 THEN p.calificacion END) AS Parcial5,
        MAX(CASE WHEN p.clave_tipo_examen = 8 AND p.numero_parcial = 6 THEN p.calificacion END) AS Parcial6,
        MAX(CASE WHEN p.clave_tipo_examen = 8 AND p.numero_parcial = 7 THEN p.calificacion END) AS Parcial7,
        MAX(CASE WHEN p.clave_tipo_examen = 8 AND p.numero_parcial = 8 THEN p.calificacion END) AS Parcial8,
        MAX(CASE WHEN p.clave_tipo_examen = 8 AND p.numero_parcial = 9 THEN p.calificacion END) AS Parcial9,
        MAX(CASE WHEN p.clave_tipo_examen = 8 AND p.numero_parcial = 10 THEN p.calificacion END) AS Parcial10
    FROM Alumnado al
    LEFT JOIN Parciales p ON p.clave_unica = al.clave_unica AND p.clave_materia = al.clave_materia AND p.clave_grupo = al.clave_grupo
    OUTER APPLY (SELECT TOP 1 k.calificacion,
                        CASE k.id_modalidad_sd WHEN 1 THEN 'EO' WHEN 2 THEN 'EE' WHEN 3 THEN 'ET' WHEN 4 THEN 'ER' WHEN 5 THEN 'RM' END AS RegAdm
                 FROM Kar k WHERE k.clave_unica = al.clave_unica AND k.clave_materia = al.clave_materia AND k.clave_tipo_examen = 1) fo
    OUTER APPLY (SELECT TOP 1 k.calificacion,
                        CASE k.id_modalidad_sd WHEN 2 THEN 'EE' WHEN 3 THEN 'ET' WHEN 4 THEN 'ER' WHEN 5 THEN 'RM' END AS RegAdm
                 FROM Kar k WHERE k.clave_unica = al.clave_unica AND k.clave_materia = al.clave_materia AND k.clave_tipo_examen = 2) ex
    OUTER APPLY (SELECT TOP 1 k.calificacion,
                        CASE k.id_modalidad_sd WHEN 3 THEN 'ET' WHEN 4 THEN 'ER' WHEN 5 THEN 'RM' END AS RegAdm
                 FROM Kar k WHERE k.clave_unica = al.clave_unica AND k.clave_materia = al.clave_materia AND k.clave_tipo_examen = 3) ti
    GROUP BY al.clave_materia, al.clave_grupo, al.NumLista, al.clave_unica, al.Nombre,
             fo.RegAdm, ex.RegAdm, ti.RegAdm, fo.calificacion, ex.calificacion, ti.calificacion
    ORDER BY al.clave_materia, al.clave_grupo, al.NumLista;
END
GO

-- Número y fecha de acta de cada grupo de la lista para el ordinario, el extraordinario y el título.
CREATE PROCEDURE dbo.SIAE_BG_ObtenerActas
    @ListadoGrupos dbo.ListadoGruposType READONLY,
    @Ciclo VARCHAR(9),
    @Periodo VARCHAR(2),
    @TipoActa INT = NULL
AS
BEGIN
    SELECT ai.clave_materia, ai.clave_grupo,
        MAX(CASE WHEN k.clave_tipo_examen = 1 THEN k.numero_acta END) AS numero_acta_ordinario,
        MAX(CASE WHEN k.clave_tipo_examen = 1 THEN k.fecha_acta END) AS fecha_acta_ordinario,
        MAX(CASE WHEN k.clave_tipo_examen = 2 THEN k.numero_acta END) AS numero_acta_extra,
        MAX(CASE WHEN k.clave_tipo_examen = 2 THEN k.fecha_acta END) AS fecha_acta_extra,
        MAX(CASE WHEN k.clave_tipo_examen = 3 THEN k.numero_acta END) AS numero_acta_titulo,
        MAX(CASE WHEN k.clave_tipo_examen = 3 THEN k.fecha_acta END) AS fecha_acta_titulo
    FROM AlumnosInscripciones ai
    INNER JOIN @ListadoGrupos g ON g.clave_materia = CONVERT(VARCHAR(10), ai.clave_materia) AND g.clave_grupo = ai.clave_grupo
    LEFT JOIN Kardex k ON k.clave_unica = ai.clave_unica AND k.clave_materia = ai.clave_materia AND k.clave_grupo = ai.clave_grupo
                      AND k.clave_ciclo_escolar = ai.clave_ciclo_escolar AND k.periodo = ai.periodo
    WHERE ai.clave_ciclo_escolar = @Ciclo AND ai.periodo = @Periodo
    GROUP BY ai.clave_materia, ai.clave_grupo;
END
GO
