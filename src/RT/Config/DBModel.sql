CREATE TABLE IF NOT EXISTS event_data (
    id serial PRIMARY KEY,
    event_id integer,
    event_enum text,
    level text,
    source text,
    description text,
    occur_time timestamp
);

CREATE TABLE IF NOT EXISTS data_collection (
    time timestamp,
    name text,
    value text
);
