-- Schema of the TrackIt tables that the Reporting component uses.
CREATE TABLE IF NOT EXISTS ReportSchedule (
    Id serial PRIMARY KEY,
    ReportKey varchar NOT NULL,
    Enabled boolean NOT NULL
);

GRANT SELECT ON ReportSchedule TO trackitrpt;
